// Stand-in for the game's Module: a level module and its kind.
using UnityEngine;

public partial class Module : MonoBehaviour
{
    public enum Type { Normal, Passage, DeadEnd, Extraction }
    public Type type;
}
