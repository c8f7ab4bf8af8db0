// Stand-in for the game's MenuTextInput: a text field with its text and cursor.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class MenuTextInput : MonoBehaviour
{
    public TextMeshProUGUI textMain, textCursor;
    public string textCurrent = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (textMain) textMain.text = textCurrent; }
}
