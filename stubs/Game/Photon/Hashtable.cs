// Stand-in for Photon's Hashtable: a key/value table whose indexer answers null for a missing key.
namespace ExitGames.Client.Photon;

public partial class Hashtable : System.Collections.Hashtable
{
}
