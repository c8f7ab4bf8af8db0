// Stand-in for the game's ValuableObject: a valuable's worth, audio preset and grab object.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ValuableObject : MonoBehaviour
{
    public float dollarValueOriginal = 1000f;
    public float dollarValueCurrent;
    public bool dollarValueSet;
    public PhysAudio audioPreset;
    public PhysGrabObject physGrabObject;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        physGrabObject = GetComponent<PhysGrabObject>();
        dollarValueCurrent = dollarValueOriginal;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        dollarValueSet = true;
        if (Map.Instance) Map.Instance.AddValuable(this);
    }
}
