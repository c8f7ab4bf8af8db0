// Stand-in for the game's MenuSlider: a settings slider with its bar, pointer and segment texts.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class MenuSlider : MonoBehaviour
{
    public TextMeshProUGUI segmentText, segmentMaskText;
    public Transform settingsBar, sliderBG, barPointer, barSize, extraBar;
    public float value = .5f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (barSize) barSize.localScale = new Vector3(value, 1f, 1f); }
}
