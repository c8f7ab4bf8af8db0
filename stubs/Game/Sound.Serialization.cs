// Stand-in for the game's Sound (serialisation part): a Sound is copied with the prefab that holds it.
[System.Serializable]
public partial class Sound
{
}
