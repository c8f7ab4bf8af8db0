/*
 * Keeps a held phone mesh and its shadow copy in the avatar's right hand each frame. In third
 * person, when the avatar pose allows it, it also turns and stretches the left arm to the phone's
 * opposite edge and forces the flashlight renderers off. Each Tick first undoes the previous
 * Tick's arm and flashlight edits, so they never stack. Dispose undoes everything and returns the
 * phone and shadow to the transforms captured at construction.
 */
namespace BribeZa.Visuals;

using UnityEngine;

/// <summary>
/// Drives the reusable held-phone mesh toward a believable hand pose and hides only
/// the hidden third-person flashlight while the map consumes that hand.
/// </summary>
internal sealed class IPhoneMapHeldPose
{
    private readonly MapToolController owner;
    private readonly Transform phone;
    private readonly Transform shadow;
    /// <summary>
    /// Captured once. Every Tick starts from these values, so the 1.5x scale and the grip offset
    /// are applied again each frame instead of compounding.
    /// </summary>
    private readonly Vector3 cameraPosition;
    private readonly Vector3 cameraScale;
    private readonly Vector3 shadowScale;
    private MeshRenderer posedLeft;
    /// <summary>
    /// The arm pose read just before bending and the pose written after it. RestoreLeft compares
    /// against the applied pair to tell whether anything else moved the arm since.
    /// </summary>
    private Quaternion baseRotation;
    private Quaternion appliedRotation;
    private Vector3 baseScale;
    private Vector3 appliedScale;
    private bool changedLeft;
    private bool flashlightHidden;
    private Renderer flashlightMesh;
    private Renderer flashlightShadow;
    private bool originalFlashlightOff;
    private bool originalShadowOff;

    internal IPhoneMapHeldPose(MapToolController owner, Transform phone, Transform shadow)
    {
        this.owner = owner;
        this.phone = phone;
        this.shadow = shadow;
        cameraPosition = phone.localPosition;
        cameraScale = phone.localScale;
        shadowScale = shadow ? shadow.localScale : Vector3.one;
    }

    internal void Tick(bool enabled, bool firstPerson, MeshRenderer right, MeshRenderer left)
    {
        RestoreLeft();
        RestoreFlashlight();
        if (!phone) return;

        phone.localPosition = cameraPosition;
        // Only third person draws the phone at 1.5x. The shadow gets 1.5x on every Tick, whatever
        // the mode.
        phone.localScale = cameraScale * (enabled && !firstPerson ? 1.5f : 1f);
        if (shadow) shadow.localScale = shadowScale * 1.5f;
        if (!enabled || !right || !right.TryGetComponent<MeshFilter>(out MeshFilter rightFilter) || !rightFilter.sharedMesh) return;

        Bounds rightMesh = rightFilter.sharedMesh.bounds;
        // World-space grip point on the right-hand mesh: 0.005 units inside its +x bound, at the
        // centre of the bounds' y and z.
        Vector3 rightGrip = right.transform.TransformPoint(new Vector3(rightMesh.max.x - 0.005f, rightMesh.center.y, rightMesh.center.z));
        // Gives +1 or -1 for the phone-local x side facing the avatar's right, so the pinned spot
        // lands on that edge of the body.
        float side = phone.InverseTransformVector(owner.PlayerAvatar.transform.right).x >= 0f ? 1f : -1f;
        Bounds body = IPhoneMapAssets.Body.bounds;
        Vector3 pinnedSpot = new Vector3(side * (body.extents.x + 0.002f), body.min.y + 0.033f, 0f);
        // Translation only, which puts the pinned spot exactly on the right grip. First person
        // keeps the captured local position.
        if (!firstPerson) phone.position += rightGrip - phone.TransformPoint(pinnedSpot);
        if (shadow && shadow.gameObject.activeInHierarchy)
        {
            Vector3 shadowPin = pinnedSpot;
            // The shadow works out its own side sign from its own axes, then reuses the phone's
            // pin height and edge distance.
            shadowPin.x = (shadow.InverseTransformVector(owner.PlayerAvatar.transform.right).x >= 0f ? 1f : -1f) * Mathf.Abs(pinnedSpot.x);
            shadow.position += rightGrip - shadow.TransformPoint(shadowPin);
        }

        if (firstPerson || !left || !left.TryGetComponent<MeshFilter>(out MeshFilter leftFilter) || !leftFilter.sharedMesh) return;

        PlayerAvatarVisuals visuals = owner.PlayerAvatar.playerAvatarVisuals;
        if (!visuals || visuals.currentPose == PlayerAvatarVisuals.Pose.Skinny || visuals.currentPose == PlayerAvatarVisuals.Pose.Healthy) return;
        posedLeft = left;

        Transform leftTransform = left.transform;
        baseRotation = leftTransform.localRotation;
        baseScale = leftTransform.localScale;
        Bounds leftMesh = leftFilter.sharedMesh.bounds;
        Vector3 leftGrip = leftTransform.TransformPoint(new Vector3(leftMesh.min.x + 0.005f, leftMesh.center.y, leftMesh.center.z));
        Vector3 leftPivot = leftTransform.position;
        Vector3 mirroredPinnedSpot = phone.TransformPoint(new Vector3(-pinnedSpot.x, pinnedSpot.y, pinnedSpot.z));
        Vector3 currentGrip = leftGrip - leftPivot;
        Vector3 targetGrip = mirroredPinnedSpot - leftPivot;
        // A length under 0.01 would make the rotation and the ratio unstable, so the arm is left
        // alone. changedLeft stays false, so the next RestoreLeft does nothing.
        if (currentGrip.sqrMagnitude < 0.0001f || targetGrip.sqrMagnitude < 0.0001f) return;

        leftTransform.rotation = Quaternion.FromToRotation(currentGrip, targetGrip) * leftTransform.rotation;
        // Reach ratio applied along local x only. For example, a target of 0.3 over a current 0.2
        // gives 1.5, which is then clamped to 0.5–1.8.
        float forearmScale = Mathf.Clamp(targetGrip.magnitude / currentGrip.magnitude, 0.5f, 1.8f);
        leftTransform.localScale = Vector3.Scale(baseScale, new Vector3(forearmScale, 1f, 1f));
        appliedRotation = leftTransform.localRotation;
        appliedScale = leftTransform.localScale;
        changedLeft = true;

        FlashlightController flashlight = owner.PlayerAvatar.flashlightController;
        if (!flashlight) return;
        flashlightMesh = flashlight.mesh;
        flashlightShadow = flashlight.meshShadows;
        // Saves the earlier forceRenderingOff states, so RestoreFlashlight puts back what was
        // there rather than turning rendering on.
        originalFlashlightOff = flashlightMesh && flashlightMesh.forceRenderingOff;
        originalShadowOff = flashlightShadow && flashlightShadow.forceRenderingOff;
        if (flashlightMesh) flashlightMesh.forceRenderingOff = true;
        if (flashlightShadow) flashlightShadow.forceRenderingOff = true;
        flashlightHidden = true;
    }

    private void RestoreLeft()
    {
        // Reverts only the values that still match what Tick wrote. A rotation or scale changed by
        // something else since then is kept.
        if (!changedLeft || !posedLeft) { changedLeft = false; return; }
        Transform leftTransform = posedLeft.transform;
        if (Quaternion.Angle(leftTransform.localRotation, appliedRotation) < 0.01f) leftTransform.localRotation = baseRotation;
        if ((leftTransform.localScale - appliedScale).sqrMagnitude < 1e-6f) leftTransform.localScale = baseScale;
        changedLeft = false;
    }

    private void RestoreFlashlight()
    {
        if (!flashlightHidden) return;
        if (flashlightMesh) flashlightMesh.forceRenderingOff = originalFlashlightOff;
        if (flashlightShadow) flashlightShadow.forceRenderingOff = originalShadowOff;
        flashlightHidden = false;
    }

    internal void Dispose()
    {
        RestoreLeft();
        RestoreFlashlight();
        // The phone may already be destroyed, and Unity's object bool check skips the writes in
        // that case.
        if (phone)
        {
            phone.localPosition = cameraPosition;
            phone.localScale = cameraScale;
        }
        if (shadow) shadow.localScale = shadowScale;
    }
}
