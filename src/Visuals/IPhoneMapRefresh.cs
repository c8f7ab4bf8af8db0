namespace BribeZa.Visuals;

using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

/// <summary>
/// Couples follower and native marker projection to one render frame. The camera
/// renderer remains owned by DirtFinder; no replacement camera, material or
/// render texture is created.
/// </summary>
internal sealed class IPhoneMapRefresh
{
    /// <summary>
    /// These private fields are read by name.
    /// </summary>
    private static readonly AccessTools.FieldRef<DirtFinderMapPlayer, Transform> Player = AccessTools.FieldRefAccess<DirtFinderMapPlayer, Transform>("PlayerTransform");
    private static readonly AccessTools.FieldRef<DirtFinderMapPlayer, Vector3> Offset = AccessTools.FieldRefAccess<DirtFinderMapPlayer, Vector3>("StartOffset");
    private readonly Map map;
    private readonly Camera camera;
    internal readonly CameraUpdate Scheduler;
    private readonly DirtFinderMapPlayer follower;
    private readonly List<MapValuable> valuables = new List<MapValuable>();
    private readonly List<MapCustomEntity> customs = new List<MapCustomEntity>();
    private bool enabled;
    private bool markersDirty = true;

    private IPhoneMapRefresh(Map map, Camera camera, CameraUpdate scheduler, DirtFinderMapPlayer follower)
    {
        this.map = map;
        this.camera = camera;
        Scheduler = scheduler;
        this.follower = follower;
    }

    internal static IPhoneMapRefresh Bind(Map map, Camera camera)
    {
        CameraUpdate scheduler = camera.GetComponent<CameraUpdate>();
        DirtFinderMapPlayer player = camera.transform.parent ? camera.transform.parent.GetComponent<DirtFinderMapPlayer>() : null;
        // The hook only works when this scheduler drives exactly this camera; otherwise null is
        // returned and the native refresh stays in use.
        if (!scheduler || !player || scheduler.cams == null || scheduler.cams.Count != 1 || scheduler.cams[0] != camera)
        {
            Plugin.Instance.Warn("iPhone smooth map retained native refresh: camera scheduler layout changed.");
            return null;
        }
        return new IPhoneMapRefresh(map, camera, scheduler, player);
    }

    internal bool Active => enabled && map && map.Active && camera && camera.gameObject.activeInHierarchy && Scheduler && Scheduler.enabled;
    internal void SetEnabled(bool value) => enabled = value;
    internal void MarkMarkersDirty() => markersDirty = true;

    /// <summary>
    /// Moves the renderer's parent from its one-shot player snapshot to the local
    /// transform, then updates only valid marker components in the already-active
    /// overlay.
    /// </summary>
    internal void PrepareFrame()
    {
        Transform player = Player(follower);
        // When the follower's stored player transform is gone, the local player stands in.
        if (!player && PlayerController.instance) player = PlayerController.instance.transform;
        if (player)
        {
            // In shop, arena and lobby the follower sits at the overlay origin plus offset, with
            // no player position or rotation.
            bool tracksPlayer = !SemiFunc.RunIsShop() && !SemiFunc.RunIsArena() && !SemiFunc.RunIsLobby();
            follower.transform.position = map.OverLayerParent.position + Offset(follower) + (tracksPlayer ? player.position * map.Scale : Vector3.zero);
            follower.transform.rotation = tracksPlayer ? player.rotation : Quaternion.identity;
            Vector3 local = follower.transform.localPosition;
            // Local height is forced to zero so the follower stays in the map plane.
            follower.transform.localPosition = new Vector3(local.x, 0f, local.z);
        }

        // markersDirty starts true, so the first frame always scans. Inactive markers are cached
        // too and filtered per frame below.
        if (markersDirty)
        {
            valuables.Clear();
            customs.Clear();
            map.OverLayerParent.GetComponentsInChildren(true, valuables);
            map.OverLayerParent.GetComponentsInChildren(true, customs);
            markersDirty = false;
        }

        // The cache may hold destroyed or disabled markers until the next rescan; they are skipped
        // here.
        foreach (MapValuable valuable in valuables)
            if (valuable && valuable.isActiveAndEnabled && valuable.target)
                map.CustomPositionSet(valuable.transform, valuable.target.transform);

        foreach (MapCustomEntity custom in customs)
            if (custom && custom.isActiveAndEnabled && custom.Parent && custom.Parent.gameObject.activeSelf)
                map.CustomPositionSet(custom.transform, custom.Parent);
    }
}

/// <summary>
/// In-place high-FPS schedule around the existing DirtFinder LateUpdate.
///
/// The coupled projection runs right before the native LateUpdate, and the
/// refresh throttle is suspended for that call only; the Postfix restores the
/// native rate and timer afterwards.
/// </summary>
[HarmonyPatch(typeof(CameraUpdate), "LateUpdate")]
internal static class IPhoneMapRefreshHook
{
    private static readonly AccessTools.FieldRef<CameraUpdate, float> Timer = AccessTools.FieldRefAccess<CameraUpdate, float>("updateTimer");
    private struct State { internal bool Applied; internal float Rate; internal float Timer; }

    private static void Prefix(CameraUpdate __instance, out State __state)
    {
        // A default state has Applied false, so Postfix leaves other schedulers and inactive
        // frames alone.
        __state = default;
        IPhoneMapRefresh refresh = IPhoneMapView.Current ? IPhoneMapView.Current.Refresh : null;
        if (refresh == null || !refresh.Active || refresh.Scheduler != __instance) return;
        refresh.PrepareFrame();
        // Rate and timer are saved before zeroing so Postfix can put back the exact native
        // throttle state.
        __state = new State { Applied = true, Rate = __instance.updateRate, Timer = Timer(__instance) };
        // With the rate and timer at zero, the throttle is suspended for this LateUpdate only.
        __instance.updateRate = 0f;
        Timer(__instance) = 0f;
    }

    private static void Postfix(CameraUpdate __instance, State __state)
    {
        if (!__state.Applied) return;
        // Restoring after the call leaves the native rate and timer unchanged for every other
        // frame.
        __instance.updateRate = __state.Rate;
        Timer(__instance) = __state.Timer;
    }

}

/// <summary>
/// DirtFinder appends markers synchronously. Marking the coupled host dirty is
/// enough to project an added target on the following frame without
/// scanning marker collections during map-idle frames.
/// </summary>
[HarmonyPatch]
internal static class IPhoneMapMarkerHooks
{
    private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        foreach (string name in new[] { "AddValuable", "AddCustom" })
        {
            var method = AccessTools.Method(typeof(Map), name);
            // A method absent from Map is skipped, so only the hooks that resolve are patched.
            if (method != null) yield return method;
        }
    }

    private static void Postfix(Map __instance)
    {
        // Only maps carrying the view are tracked; Refresh is null when Bind kept the native
        // refresh.
        IPhoneMapView view = __instance.GetComponent<IPhoneMapView>();
        if (view) view.Refresh?.MarkMarkersDirty();
    }

}

internal readonly struct IPhoneMapVitals
{
    internal readonly int Health;
    internal readonly int MaximumHealth;
    internal readonly int Stamina;
    internal readonly int MaximumStamina;
    /// <summary>
    /// Nullable, so an absent value stays distinct from zero.
    /// </summary>
    internal readonly int? Remaining;

    internal IPhoneMapVitals(int health, int maximumHealth, int stamina, int maximumStamina, int? remaining)
    {
        Health = health; MaximumHealth = maximumHealth;
        Stamina = stamina; MaximumStamina = maximumStamina;
        Remaining = remaining;
    }
}
