// Stand-in for the game's MenuElementLanguage: a language entry with its border and background.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class MenuElementLanguage : MonoBehaviour
{
    public TextMeshProUGUI textName;
    public RawImage border, background;
    public string languageName = "English";

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (textName) textName.text = languageName; }
}
