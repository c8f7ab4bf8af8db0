// Stand-in for the game's PhysGrabber: a player's grab beam.
using UnityEngine;

public partial class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public bool isLocal = true;
    public PhysGrabObject grabbedPhysGrabObject;

    public void Grab(PhysGrabObject target)
    {
        Release();
        grabbedPhysGrabObject = target;
        if (target) target.GrabStarted(this);
    }

    public void Release()
    {
        if (grabbedPhysGrabObject) grabbedPhysGrabObject.GrabEnded(this);
        grabbedPhysGrabObject = null;
    }
}
