// Stand-in for the game's PhysAudio: a named physics audio preset asset.
using UnityEngine;

public partial class PhysAudio : ScriptableObject
{
}
