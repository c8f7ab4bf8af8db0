// Stand-in for the game's ValuableDiscoverGraphic: the corner frame shown around a discovered valuable.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public partial class ValuableDiscoverGraphic : MonoBehaviour
{
    public enum State { Discover, Reminder, Bad }
    public State state;
    public RectTransform topLeft, topRight, botLeft, botRight, middle;
    public Color colorDiscover = new Color(1f, .55f, 0f, 1f), colorReminder = Color.white, colorBad = Color.red;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        Color color = state == State.Discover ? colorDiscover : state == State.Reminder ? colorReminder : colorBad;
        foreach (RectTransform corner in new[] { topLeft, topRight, botLeft, botRight, middle })
            if (corner && corner.TryGetComponent(out Image image)) image.color = color;
    }
}
