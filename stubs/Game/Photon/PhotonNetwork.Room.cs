// Stand-in for Photon's PhotonNetwork (room part): the current room, off unless the host makes one, and the local player.
using Photon.Realtime;

namespace Photon.Pun;

public static partial class PhotonNetwork
{
    public static Room CurrentRoom;
    public static Player LocalPlayer = new Player();
    public static bool InRoom => CurrentRoom != null;
}
