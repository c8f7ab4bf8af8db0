// Stand-in for the game's MenuCursor: the menu pointer, placed from the mouse position.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MenuCursor : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { Update(); }

    void Update() { transform.localPosition = SemiFunc.UIMousePosToUIPos(Input.mousePosition); }
}
