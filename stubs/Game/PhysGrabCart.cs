// Stand-in for the game's PhysGrabCart: the cart's value screen.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PhysGrabCart : MonoBehaviour
{
    public PhysGrabCartValueScreen valueScreen;
    public int haulCurrent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (valueScreen && valueScreen.displayText) valueScreen.displayText.text = "$" + haulCurrent; }
}
