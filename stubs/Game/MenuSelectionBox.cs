// Stand-in for the game's MenuSelectionBox: the highlight box with its idle, moving and click-flash colours.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public partial class MenuSelectionBox : MonoBehaviour
{
    public static MenuSelectionBox instance;
    public static Color colorIdleDefault = new Color(.1f, .35f, 1f, .25f), colorMovingDefault = new Color(.2f, .5f, 1f, .5f);
    public RawImage image;
    public bool moving;
    Color clickColor;
    float clickTimer;

    void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        if (clickTimer > 0f) { ClickColorAnimate(); return; }
        image.color = moving ? colorMovingDefault : colorIdleDefault;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetClick(Color color)
    {
        clickColor = color;
        clickTimer = .2f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ClickColorAnimate()
    {
        clickTimer -= Time.deltaTime;
        image.color = Color.Lerp(moving ? colorMovingDefault : colorIdleDefault, clickColor, clickTimer / .2f);
    }
}
