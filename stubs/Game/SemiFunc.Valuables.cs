// Stand-in for the game's SemiFunc helpers used by valuables and the map: RPC checks and level state.
using Photon.Pun;

public static partial class SemiFunc
{
    public enum CosmeticType { ARM_RIGHT, ARM_LEFT }

    public static bool MasterOnlyRPC(PhotonMessageInfo _info) => !GameManager.Multiplayer() || PhotonNetwork.IsMasterClient;

    public static bool RunIsShop() => RunManager.instance && RunManager.instance.levelCurrent && RunManager.instance.levelCurrent == RunManager.instance.levelShop;

    public static bool RunIsLobby() => RunManager.instance && RunManager.instance.levelCurrent && RunManager.instance.levelCurrent == RunManager.instance.levelLobby;

    public static bool RunIsArena() => RunManager.instance && RunManager.instance.levelCurrent && RunManager.instance.levelCurrent == RunManager.instance.levelArena;
}
