// Stand-in for the game's MenuBigButton: a keybind button with its main and back backgrounds.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public partial class MenuBigButton : MonoBehaviour
{
    public RawImage mainButtonBG, behindButtonBG;
    public Color colorMain = new Color(1f, .55f, 0f, 1f), colorBehind = new Color(.5f, .25f, 0f, 1f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { Update(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        if (mainButtonBG) mainButtonBG.color = colorMain;
        if (behindButtonBG) behindButtonBG.color = colorBehind;
    }
}
