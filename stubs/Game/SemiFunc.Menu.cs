// Stand-in for the game's SemiFunc (menu part): mouse position to UI canvas position.
using UnityEngine;

public static partial class SemiFunc
{
    public static Vector2 UIMousePosToUIPos(Vector2 mousePos)
    {
        Vector3[] corners = new Vector3[4];
        corners[2] = new Vector3(Screen.width, Screen.height, 0f);
        if (corners[2].x <= 0f || corners[2].y <= 0f) return Vector2.zero;
        return new Vector2(mousePos.x / corners[2].x * 720f, mousePos.y / corners[2].y * 405f);
    }
}
