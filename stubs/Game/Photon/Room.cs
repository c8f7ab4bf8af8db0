// Stand-in for Photon's Room: a joined room whose custom properties are stored here.
using ExitGames.Client.Photon;

namespace Photon.Realtime;

public partial class Room
{
    public string Name;
    public Hashtable CustomProperties = new Hashtable();

    public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, object webFlags = null)
    {
        foreach (System.Collections.DictionaryEntry entry in propertiesToSet)
            if (entry.Value == null) CustomProperties.Remove(entry.Key);
            else CustomProperties[entry.Key] = entry.Value;
        return true;
    }
}
