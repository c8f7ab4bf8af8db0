// Stand-in for the game's PhysGrabObjectImpactDetector: impact audio and value loss on breaks.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public partial class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public PhysAudio impactAudio;
    public ValuableObject valuableObject;
    public int breakCount;

    private void Start()
    {
        valuableObject = GetComponent<ValuableObject>();
        if (valuableObject) impactAudio = valuableObject.audioPreset;
    }

    public void Break(float valueLost, bool loseValue = true) => BreakRPC(valueLost, loseValue, new PhotonMessageInfo());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BreakRPC(float valueLost, bool _loseValue, PhotonMessageInfo _info)
    {
        if (!SemiFunc.MasterOnlyRPC(_info)) return;
        breakCount++;
        var valuable = valuableObject ? valuableObject : GetComponent<ValuableObject>();
        if (_loseValue && valuable) valuable.dollarValueCurrent = Mathf.Max(0f, valuable.dollarValueCurrent - valueLost);
    }
}
