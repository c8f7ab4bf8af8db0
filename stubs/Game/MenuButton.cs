// Stand-in for the game's MenuButton: a menu label coloured by its normal, hover and clicked state every frame.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class MenuButton : MonoBehaviour
{
    public bool disabled, customColors, hovering;
    public TextMeshProUGUI buttonText;
    public Color colorNormal = new Color(.5f, .5f, .5f, 1f), colorHover = Color.white, colorClick = new Color(1f, .55f, 0f, 1f);
    float clickTimer;
    int shown = -1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { if (!buttonText) buttonText = GetComponentInChildren<TextMeshProUGUI>(true); }

    void Update()
    {
        if (clickTimer > 0f) clickTimer -= Time.deltaTime;
        int state = disabled ? 0 : clickTimer > 0f ? 2 : hovering ? 1 : 0;
        if (state == 1 && shown != 1 && MenuManager.instance) MenuManager.instance.MenuEffectHover();
        shown = state;
        if (state == 2) ButtonClicked();
        else if (state == 1) ButtonHover();
        else ButtonNormal();
    }

    public void OnSelect()
    {
        if (disabled) return;
        clickTimer = .2f;
        if (MenuSelectionBox.instance && AssetManager.instance) MenuSelectionBox.instance.SetClick(AssetManager.instance.colorYellow);
        if (MenuManager.instance) MenuManager.instance.MenuEffectClick(MenuManager.MenuClickEffectType.Tick);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ButtonNormal() { buttonText.color = colorNormal; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ButtonHover() { buttonText.color = colorHover; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ButtonClicked() { buttonText.color = colorClick; }
}
