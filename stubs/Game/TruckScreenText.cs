// Stand-in for the game's TruckScreenText: the truck's message screen naming the sender.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class TruckScreenText : MonoBehaviour
{
    public TextMeshProUGUI textMesh;
    public string message = "Get to work.";

    void Start() { UpdateTaxmanNickname("TAXMAN"); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTaxmanNickname(string newName)
    {
        if (textMesh) textMesh.text = "\n\n<color=#4d0000ff><b>" + newName + ":</b></color>\n" + message;
    }
}
