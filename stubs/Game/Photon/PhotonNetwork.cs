// Stand-in for Photon's PhotonNetwork: single player, so this client is the master.
namespace Photon.Pun;

public static partial class PhotonNetwork
{
    public static bool IsMasterClient => true;
}
