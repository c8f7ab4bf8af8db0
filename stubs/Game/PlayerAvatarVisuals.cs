// Stand-in for the game's PlayerAvatarVisuals: the avatar's body model and pose.
using UnityEngine;

public partial class PlayerAvatarVisuals : MonoBehaviour
{
    public enum Pose { Default, Skinny, Healthy }
    public Pose currentPose;
    public bool showSelf;

    public bool ShowSelfCheck() => showSelf;
}
