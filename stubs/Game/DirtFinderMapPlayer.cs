// Stand-in for the game's DirtFinderMapPlayer: moves the map camera rig with the player.
using UnityEngine;

public partial class DirtFinderMapPlayer : MonoBehaviour
{
    private Transform PlayerTransform;
    private Vector3 StartOffset;

    private void Start()
    {
        if (PlayerController.instance) PlayerTransform = PlayerController.instance.transform;
        if (Map.Instance) StartOffset = transform.position - Map.Instance.OverLayerParent.position;
    }

    private void LateUpdate()
    {
        if (!PlayerTransform || !Map.Instance) return;
        transform.position = Map.Instance.OverLayerParent.position + StartOffset + PlayerTransform.position * Map.Instance.Scale;
        transform.rotation = PlayerTransform.rotation;
        var local = transform.localPosition;
        transform.localPosition = new Vector3(local.x, 0f, local.z);
    }
}
