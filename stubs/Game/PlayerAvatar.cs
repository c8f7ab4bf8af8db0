// Stand-in for the game's PlayerAvatar: the local player's avatar and its parts.
using Photon.Pun;
using UnityEngine;

public partial class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public bool isLocal = true;
    public PlayerHealth playerHealth;
    public PlayerAvatarVisuals playerAvatarVisuals;
    public Camera localCamera;
    public FlashlightController flashlightController;
    public MapToolController mapToolController;
    public PhysGrabber physGrabber;
    public PhotonView photonView;
    public int upgradeMapPlayerCount;

    private void Awake()
    {
        if (isLocal) instance = this;
        photonView = GetComponent<PhotonView>();
        playerHealth = GetComponent<PlayerHealth>();
        if (!playerAvatarVisuals) playerAvatarVisuals = GetComponentInChildren<PlayerAvatarVisuals>(true);
        if (!physGrabber) physGrabber = GetComponentInChildren<PhysGrabber>(true);
        if (GameDirector.instance && !GameDirector.instance.PlayerList.Contains(this)) GameDirector.instance.PlayerList.Add(this);
    }

    public void Spawn(Vector3 position, Quaternion rotation, bool fade)
    {
        transform.position = position;
        transform.rotation = rotation;
        if (PlayerController.instance)
        {
            PlayerController.instance.transform.position = position;
            PlayerController.instance.transform.rotation = rotation;
        }
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
        if (GameDirector.instance) GameDirector.instance.PlayerList.Remove(this);
    }
}
