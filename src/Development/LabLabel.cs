/*
 * Each frame, after other updates, turns the label about the vertical axis so its forward points
 * horizontally away from the main camera.
 */
using UnityEngine;

namespace BribeZa.Development;

internal sealed class LabLabel : MonoBehaviour
{
    /// <summary>
    /// Shared by all labels and fetched again whenever the cached camera is destroyed.
    /// </summary>
    static Camera viewer;

    void LateUpdate()
    {
        if (!viewer) viewer = Camera.main;
        if (!viewer) return;
        var direction = transform.position - viewer.transform.position;
        direction.y = 0;
        // Skipped within 0.1 units horizontally, where the direction is near zero.
        if (direction.sqrMagnitude > .01f)
            transform.rotation = Quaternion.LookRotation(direction);
    }
}
