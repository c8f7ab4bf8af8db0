// Stand-in for Photon's PhotonView: a networked object's identity (always owned locally in single player).
using UnityEngine;

namespace Photon.Pun;

public partial class PhotonView : MonoBehaviour
{
    public int ViewID;
    public System.Collections.Generic.List<Component> ObservedComponents = new System.Collections.Generic.List<Component>();
    public bool IsMine => true;
}
