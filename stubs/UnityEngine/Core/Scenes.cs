// Stand-in for the engine's scene manager: the active scene's name and the sceneLoaded event, raised when the game stand-in loads a scene.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public partial struct Scene
{
    internal string nm;
    internal int index;
    public string name => nm;
    public int buildIndex => index;
    public bool isLoaded => nm != null;
    public bool IsValid() => nm != null;
    public GameObject[] GetRootGameObjects() => Object.Live(true).OfType<GameObject>().Where(g => g.transform.parent is null).ToArray();
}

public static partial class SceneManager
{
    static Scene active = new() { nm = "", index = 0 };
    static int loads;
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

    public static Scene GetActiveScene() => active;

    public static void LoadScene(string sceneName)
    {
        // This stub switches scenes at once and sets buildIndex to a running load count, unlike
        // Unity, which loads at the end of the frame and takes the index from the build settings.
        active = new Scene { nm = sceneName, index = ++loads };
        if (sceneLoaded == null) return;
        foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
            try { h(active, LoadSceneMode.Single); } catch (Exception e) { Debug.LogException(e); }
    }

    internal static void Reset() { sceneLoaded = null; active = new Scene { nm = "", index = 0 }; loads = 0; }
}
