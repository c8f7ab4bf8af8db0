// Stand-in for Photon's PhotonMessageInfo: who sent an RPC.
namespace Photon.Pun;

public partial struct PhotonMessageInfo
{
}
