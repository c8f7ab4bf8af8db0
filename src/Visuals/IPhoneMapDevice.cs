/*
 * A Harmony postfix on MapToolController.Start attaches this component to each map tool whose
 * parts are all present and whose display mesh is named "display". At that point it records the
 * enabled state of every native renderer, the display material and the spring light's colour, then
 * calls Apply. Apply reads two plugin settings: one builds a phone model with a shadow-only copy
 * and hides the native renderers, and the other swaps the native display material for a copy used
 * by the live interface. LateUpdate reasserts that state each frame and re-renders the screen on a
 * throttle, while the Camera.onPostRender hook renders after the live view's source camera.
 * Refresh reapplies settings on every instance, OnDestroy restores what was recorded, and the
 * static Dispose destroys all instances and releases the shared view and assets.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(MapToolController), "Start")]
internal sealed class IPhoneMapDevice : MonoBehaviour
{
    /// <summary>
    /// Reflection accessors for non-public fields. The upgrade count decides whether the counter
    /// text is shown, and the three RoundDirector fields feed the remaining-quota figure in
    /// RenderScreen.
    /// </summary>
    private static readonly AccessTools.FieldRef<PlayerAvatar, int> CounterUpgrade = AccessTools.FieldRefAccess<PlayerAvatar, int>("upgradeMapPlayerCount");
    private static readonly AccessTools.FieldRef<MapToolController, bool> MapActive = AccessTools.FieldRefAccess<MapToolController, bool>("Active");
    private static readonly AccessTools.FieldRef<PlayerHealth, int> Health = AccessTools.FieldRefAccess<PlayerHealth, int>("health");
    private static readonly AccessTools.FieldRef<PlayerHealth, int> MaxHealth = AccessTools.FieldRefAccess<PlayerHealth, int>("maxHealth");
    private static readonly AccessTools.FieldRef<RoundDirector, int> Quota = AccessTools.FieldRefAccess<RoundDirector, int>("extractionHaulGoal");
    private static readonly AccessTools.FieldRef<RoundDirector, int> Haul = AccessTools.FieldRefAccess<RoundDirector, int>("currentHaul");
    private static readonly AccessTools.FieldRef<RoundDirector, bool> Complete = AccessTools.FieldRefAccess<RoundDirector, bool>("allExtractionPointsCompleted");
    internal MapToolController owner;
    internal Transform PhoneRoot;
    internal MeshRenderer BodyRenderer;
    internal MeshRenderer ScreenRenderer;
    internal IPhoneMapView SourceView;
    internal IPhoneMapScreen Screen;
    internal IPhoneMapGrip Grip;
    internal IPhoneMapHeldPose HeldPose;
    /// <summary>
    /// Unlike the holding flag used for the grip, this also requires the native tool's private
    /// Active field to be true.
    /// </summary>
    internal bool IsHolding => deviceApplied && owner && MapActive(owner);
    /// <summary>
    /// Snapshot taken once in Postfix, including inactive renderers. Apply and LateUpdate use it to
    /// hide them, and Apply and OnDestroy use it to restore each one's own original enabled state.
    /// </summary>
    private readonly List<(Renderer Renderer, bool Enabled)> originals = new();
    /// <summary>
    /// Each light is forced to white while the phone is shown and given back its recorded colour
    /// otherwise.
    /// </summary>
    private readonly List<(Light Light, Color Color)> castLights = new();
    private Transform shadowRoot;
    private MeshRenderer shadowBody;
    private Transform nativeShadow;
    private Material originalDisplay;
    private Material screenMaterial;
    private Material nativeInterfaceMaterial;
    private DirtFinderCounter counter;
    private Material led;
    private bool local;
    private bool deviceApplied;
    private bool interfaceApplied;
    /// <summary>
    /// Latched once phone or screen creation throws, so later Apply calls neither retry CreatePhone
    /// nor retry the interface-only screen.
    /// </summary>
    private bool failed;
    /// <summary>
    /// Unscaled time of the last RenderScreen, used by the 0.05 s throttle in LateUpdate.
    /// </summary>
    private float renderTime;
    private static void Postfix(MapToolController __instance)
    {
        // Any missing part, or a display mesh with a different name, leaves the native tool
        // untouched with no component added.
        if (!__instance.VisualTransform || !__instance.DisplayMesh || !__instance.MainUnitMesh ||
            !__instance.StickMesh || !__instance.LocalShadowsParent ||
            !__instance.DisplayMesh.TryGetComponent(out MeshFilter filter) || !filter.sharedMesh || filter.sharedMesh.name != "display")
        {
            return;
        }
        IPhoneMapDevice device = __instance.gameObject.AddComponent<IPhoneMapDevice>();
        device.owner = __instance;
        // In single player the device is always local; in multiplayer only the instance whose
        // PhotonView is owned here is local.
        device.local = !GameManager.Multiplayer() || __instance.GetComponent<PhotonView>().IsMine;
        device.originalDisplay = __instance.DisplayMesh.sharedMaterial;
        device.counter = __instance.VisualTransform.GetComponentInChildren<DirtFinderCounter>(true);
        device.led = __instance.ledMesh.sharedMaterial;
        foreach (Renderer renderer in __instance.VisualTransform.GetComponentsInChildren<Renderer>(true))
        {
            device.originals.Add((renderer, renderer.enabled));
        }
        // Shadow-parent renderers are recorded as well, so the native shadows are hidden together
        // with the visuals.
        foreach (Renderer renderer in __instance.LocalShadowsParent.GetComponentsInChildren<Renderer>(true))
        {
            device.originals.Add((renderer, renderer.enabled));
        }
        Transform spring = __instance.displaySpringTransform ? __instance.displaySpringTransform.Find("Light") : null;
        if (spring && spring.TryGetComponent(out Light light))
        {
            device.castLights.Add((light, light.color));
        }
        // Removed again in OnDestroy.
        Camera.onPostRender += device.AfterCamera;
        device.Apply();
    }

    private bool CreatePhone()
    {
        // Repeated Apply calls reuse the existing phone.
        if (PhoneRoot) return true;
        if (failed || !IPhoneMapAssets.Load()) return false;
        try
        {
            Screen ??= new IPhoneMapScreen(System.IO.Path.Combine(Plugin.Instance.ModDirectory, "models", "iphone-map"));
            Screen.FlipSourceHorizontally = false;
            screenMaterial = MakeDisplayMaterial("VBR iPhone Live OLED", Screen.Texture);
            // A u scale of -1 with an offset of 1 maps u to 1 - u, which mirrors the texture
            // horizontally; for example, u 0.25 samples 0.75.
            screenMaterial.mainTextureScale = new Vector2(-1f, 1f);
            screenMaterial.mainTextureOffset = new Vector2(1f, 0f);

            PhoneRoot = new GameObject("VBR iPhone Map").transform;
            PhoneRoot.SetParent(owner.DisplayMesh.transform, false);
            Bounds display = owner.DisplayMesh.GetComponent<MeshFilter>().sharedMesh.bounds;
            PhoneRoot.localRotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
            // Sizes the body so its mesh height along y equals 1.34 times the display depth; for
            // example, a display depth of 0.1 and a body height of 0.15 give 0.134 / 0.15 ≈ 0.893.
            float scale = display.size.z * 1.34f / IPhoneMapAssets.Body.bounds.size.y;
            PhoneRoot.localScale = Vector3.one * scale;
            PhoneRoot.localPosition = display.center - Vector3.up * 0.066f - Vector3.forward * 0.065f;
            BodyRenderer = AddMesh(PhoneRoot, "Phone body", IPhoneMapAssets.Body, IPhoneMapAssets.Finish);
            ScreenRenderer = AddMesh(PhoneRoot, "OLED", IPhoneMapAssets.Screen, screenMaterial);
            ScreenRenderer.shadowCastingMode = ShadowCastingMode.Off;
            ScreenRenderer.receiveShadows = false;

            // The shadow copy has to live under the native shadow hierarchy's "main unit_1x1"
            // child. If that child is absent, the throw drops into the catch and the whole phone
            // is torn down.
            Transform nativeShadow = owner.LocalShadowsParent.transform.Find("main unit_1x1");
            if (!nativeShadow) throw new InvalidOperationException("Native map shadow layout changed.");
            this.nativeShadow = nativeShadow;
            shadowRoot = new GameObject("VBR iPhone Map Shadow").transform;
            shadowRoot.SetParent(nativeShadow, false);
            // Places shadowRoot relative to the native shadow object at the same offset that
            // PhoneRoot has relative to MainUnitMesh.
            Matrix4x4 shadowTransform = owner.MainUnitMesh.transform.worldToLocalMatrix * PhoneRoot.localToWorldMatrix;
            shadowRoot.localPosition = shadowTransform.GetColumn(3);
            shadowRoot.localRotation = shadowTransform.rotation;
            shadowRoot.localScale = shadowTransform.lossyScale;
            shadowBody = AddMesh(shadowRoot, "Phone shadow", IPhoneMapAssets.Body, IPhoneMapAssets.Finish);
            // Renders no visible surface and only casts shadows.
            shadowBody.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            shadowBody.receiveShadows = false;
            Grip = new IPhoneMapGrip(owner, PhoneRoot);
            HeldPose = new IPhoneMapHeldPose(owner, PhoneRoot, shadowRoot);
            RenderScreen();
            return true;
        }
        catch (Exception exception)
        {
            // Partially built state is undone in creation order, so the next CreatePhone returns
            // false early instead of reusing half an object.
            failed = true;
            Grip?.Dispose();
            Grip = null;
            HeldPose?.Dispose();
            HeldPose = null;
            if (PhoneRoot) Destroy(PhoneRoot.gameObject);
            PhoneRoot = null;
            if (shadowRoot) Destroy(shadowRoot.gameObject);
            shadowRoot = null;
            Screen?.Dispose();
            Screen = null;
            if (screenMaterial) Destroy(screenMaterial);
            screenMaterial = null;
            Plugin.Instance.Warn("iPhone map binding retained native rendering: " + exception.Message);
            return false;
        }
    }

    private static MeshRenderer AddMesh(Transform parent, string name, Mesh mesh, Material material)
    {
        GameObject holder = new(name);
        holder.transform.SetParent(parent, false);
        holder.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer renderer = holder.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        return renderer;
    }

    private void Apply()
    {
        if (!owner) return;
        // CreatePhone is only attempted when the device setting is on, because the &&
        // short-circuits.
        bool phone = Plugin.Instance.IPhoneMapDevice.Value && CreatePhone();
        bool liveInterface = Plugin.Instance.IPhoneMapInterface.Value;
        // Only the local instance drives the shared live view.
        if (local) SourceView = IPhoneMapView.Ensure(liveInterface, phone);
        // With the interface on but no phone, a screen is still created once; a failure here also
        // sets the failed latch.
        if (!phone && liveInterface && Screen == null && !failed)
        {
            try
            {
                Screen = new IPhoneMapScreen(System.IO.Path.Combine(Plugin.Instance.ModDirectory, "models", "iphone-map"));
            }
            catch (Exception exception)
            {
                failed = true;
                Plugin.Instance.Warn("iPhone map interface unavailable: " + exception.Message);
            }
        }
        // Built once from the original display texture and then kept for later Apply calls.
        if (!phone && liveInterface && local && !nativeInterfaceMaterial)
        {
            nativeInterfaceMaterial = MakeDisplayMaterial("VBR Maps on native device", originalDisplay.mainTexture);
        }
        // Renderers are toggled only when the phone state changes. Turning the phone off restores
        // each renderer's recorded state rather than enabling it outright.
        if (deviceApplied != phone)
        {
            foreach ((Renderer renderer, bool enabled) in originals)
            {
                if (renderer) renderer.enabled = !phone && enabled;
            }
            if (PhoneRoot) PhoneRoot.gameObject.SetActive(phone);
            if (shadowRoot) shadowRoot.gameObject.SetActive(phone);
        }
        // The native material is swapped only without a phone, with the interface on and with the
        // copy available; every other case puts back the original.
        owner.DisplayMesh.sharedMaterial = !phone && liveInterface && nativeInterfaceMaterial
            ? nativeInterfaceMaterial
            : originalDisplay;
        deviceApplied = phone;
        interfaceApplied = liveInterface;
        foreach ((Light light, Color color) in castLights)
        {
            if (light) light.color = phone ? Color.white : color;
        }
        UpdateGrip();
        RenderScreen();
    }

    private void LateUpdate()
    {
        if (!owner)
        {
            return;
        }
        // Re-ensured every frame with the flags last applied, not with the live settings.
        if (local) SourceView = IPhoneMapView.Ensure(interfaceApplied, deviceApplied);
        UpdateGrip();
        if (deviceApplied)
        {
            foreach ((Light light, Color color) in castLights)
            {
                if (light && light.color != Color.white) light.color = Color.white;
            }
            // While the phone is applied, the native renderers are forced off every frame and not
            // only on a change in Apply.
            foreach ((Renderer renderer, _) in originals)
            {
                if (renderer) renderer.enabled = false;
            }
            if (BodyRenderer)
            {
                // Track the native shadow mode and layers at runtime.
                BodyRenderer.shadowCastingMode = owner.MainUnitMesh.shadowCastingMode;
                BodyRenderer.gameObject.layer = owner.MainUnitMesh.gameObject.layer;
                if (ScreenRenderer) ScreenRenderer.gameObject.layer = owner.DisplayMesh.gameObject.layer;
                if (shadowBody && nativeShadow)
                {
                    shadowBody.gameObject.layer = nativeShadow.gameObject.layer;
                }
            }
        }
        // A running Live View camera owns the render cadence. Otherwise the
        // screen is re-rendered on a throttle while the device is visible.
        bool cameraOwnsScreen = SourceView && SourceView.Refresh != null && SourceView.Refresh.Active;
        // For example, after a render at 10.00 s a frame at 10.03 s skips and a frame at 10.06 s
        // renders.
        if (deviceApplied && !cameraOwnsScreen && owner.VisualTransform.gameObject.activeInHierarchy && Time.unscaledTime - renderTime >= 0.05f) RenderScreen();
    }

    private void UpdateGrip()
    {
        // Holding follows whether the native visual transform is active, not the tool's Active
        // field.
        bool holding = deviceApplied && owner.VisualTransform.gameObject.activeInHierarchy;
        // selfView is true only for the local instance when avatar visuals exist and ShowSelfCheck
        // returns false.
        bool selfView = local && owner.PlayerAvatar.playerAvatarVisuals && !owner.PlayerAvatar.playerAvatarVisuals.ShowSelfCheck();
        Grip?.Tick(holding, selfView);
        HeldPose?.Tick(holding, selfView, Grip?.RightSource, Grip?.LeftSource);
    }

    private Material MakeDisplayMaterial(string name, Texture texture)
    {
        // Copies the tool's display material and forces white base and emission colours so the new
        // texture is shown untinted.
        Material material = new(owner.DisplayMaterial) { name = name, mainTexture = texture };
        if (material.HasProperty("_EmissionMap")) material.SetTexture("_EmissionMap", texture);
        material.SetColor("_Color", Color.white);
        if (material.HasProperty("_EmissionColor")) material.SetColor("_EmissionColor", Color.white);
        return material;
    }

    private void AfterCamera(Camera camera)
    {
        // Reacts only to the live view's source camera. The native target is synced first, then
        // the screen renders when the tool is visible.
        if (SourceView && camera == SourceView.SourceCamera && owner)
        {
            SourceView.SyncNativeTarget();
            if (owner.VisualTransform.gameObject.activeInHierarchy) RenderScreen();
        }
    }

    private void RenderScreen()
    {
        // RenderScreen does nothing without a phone, so an interface-only screen is never drawn
        // here.
        if (Screen == null || !owner) return;
        if (!deviceApplied) return;
        // Non-local instances always show Waiting. Otherwise the shop check runs first, then lobby
        // or arena, and Map is the default.
        IPhoneMapScreenMode mode = !local ? IPhoneMapScreenMode.Waiting :
            SemiFunc.RunIsShop() ? IPhoneMapScreenMode.Shop :
            SemiFunc.RunIsLobby() || SemiFunc.RunIsArena() ? IPhoneMapScreenMode.Lobby :
            IPhoneMapScreenMode.Map;
        // A local instance uses the live view's texture when one exists and the native display
        // texture otherwise; remote instances pass null.
        Texture content = local && SourceView ? SourceView.Source : local ? originalDisplay.mainTexture : null;
        // Counter text is passed only when the avatar's map upgrade count is above zero.
        string count = counter && owner.PlayerAvatar && CounterUpgrade(owner.PlayerAvatar) > 0 ? counter.NumberText.text : null;
        Color? indicator = led && led.HasProperty("_EmissionColor") ? led.GetColor("_EmissionColor") : null;
        IPhoneMapVitals? vitals = null;
        if (local && owner.PlayerAvatar && owner.PlayerAvatar.playerHealth && PlayerController.instance)
        {
            PlayerHealth health = owner.PlayerAvatar.playerHealth;
            PlayerController controller = PlayerController.instance;
            // Null outside Map mode or without a RoundDirector, and 0 once all extraction points
            // are complete. Otherwise it is goal minus haul clamped at 0; for example, a goal of
            // 5000 with a haul of 3200 gives 1800, and a haul of 5600 gives 0.
            int? remaining = mode != IPhoneMapScreenMode.Map || !RoundDirector.instance ? null :
                Complete(RoundDirector.instance) ? 0 : Mathf.Max(0, Quota(RoundDirector.instance) - Haul(RoundDirector.instance));
            // Energy values are rounded up, so 37.2 is shown as 38.
            vitals = new IPhoneMapVitals(
                Health(health), MaxHealth(health),
                Mathf.CeilToInt(controller.EnergyCurrent), Mathf.CeilToInt(controller.EnergyStart),
                remaining);
        }
        Screen.Render(content, interfaceApplied, mode, Map.Instance && local ? Map.Instance.PlayerLayer : (int?)null, count, indicator, vitals);
        renderTime = Time.unscaledTime;
    }

    internal static void Refresh()
    {
        // Includes inactive objects, so every instance picks up changed settings.
        foreach (IPhoneMapDevice binding in FindObjectsOfType<IPhoneMapDevice>(true)) binding.Apply();
    }

    private void OnDestroy()
    {
        // Unsubscribing the static event first keeps cameras from calling into this destroyed
        // component.
        Camera.onPostRender -= AfterCamera;
        foreach ((Light light, Color color) in castLights)
        {
            if (light) light.color = color;
        }

        HeldPose?.Dispose();
        HeldPose = null;
        Grip?.Dispose();
        Grip = null;
        foreach ((Renderer renderer, bool enabled) in originals)
        {
            if (renderer) renderer.enabled = enabled;
        }
        if (owner && owner.DisplayMesh)
        {
            owner.DisplayMesh.sharedMaterial = originalDisplay;
        }
        if (PhoneRoot) Destroy(PhoneRoot.gameObject);
        if (shadowRoot) Destroy(shadowRoot.gameObject);
        Screen?.Dispose();
        Screen = null;
        if (screenMaterial) Destroy(screenMaterial);
        if (nativeInterfaceMaterial) Destroy(nativeInterfaceMaterial);
    }

    internal static void Dispose()
    {
        // Destroy is deferred to the end of the frame, so each instance's OnDestroy runs after the
        // shared view and assets below are disposed.
        foreach (IPhoneMapDevice binding in FindObjectsOfType<IPhoneMapDevice>(true)) Destroy(binding);
        IPhoneMapView.Dispose();
        IPhoneMapAssets.Dispose();
    }
}
