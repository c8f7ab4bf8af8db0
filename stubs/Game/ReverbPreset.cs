// Stand-in for the game's ReverbPreset asset.
using UnityEngine;

public partial class ReverbPreset : ScriptableObject
{
}
