// Stand-in for the game's StartRoom: marks a level's start room module.
using UnityEngine;

public partial class StartRoom : MonoBehaviour
{
}
