// Stand-in for Photon's Player: a client in the room, known by its actor number.
namespace Photon.Realtime;

public partial class Player
{
    public int ActorNumber = 1;
    public string NickName = "Player";
}
