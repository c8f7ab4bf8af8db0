/*
 * A mod plugin that registers feature switches, patches the game with Harmony, and swaps menu
 * music, sounds, theme colours and several item models. Awake binds every setting, creates the
 * clip catalog, loads the moon art and palette, applies patches and starts Initialize, which waits
 * for audio loading before the first discovery pass. Each scene load repeats that discovery one
 * frame later. Setting changes only raise dirty flags, and Update turns each flag into one refresh
 * call. An F8 diagnostics dump writes menu graphics and audio state to JSON, and OnDestroy undoes
 * hooks and releases what each feature holds.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BribeZa
{
    /// <summary>
    /// Builds a read-only snapshot of menu graphics, loaded clips and playing sources and writes it
    /// to disk. It reads Plugin.Instance and its Catalog, so it can run only after Awake has set
    /// both.
    /// </summary>
    static class DevelopmentDiagnostics
    {
        /// <summary>
        /// Climbs from the given transform to the root, then reverses the names so the root comes
        /// first: a button under Menu under Canvas gives "Canvas/Menu/Button". The loop stops when
        /// Unity's bool test on the parent is false.
        /// </summary>
        internal static string Hierarchy(Transform transform)
        {
            var parts = new List<string>();
            for (Transform value = transform; value; value = value.parent) { parts.Add(value.name); }
            parts.Reverse();
            return string.Join("/", parts);
        }

        internal static void WriteInventory()
        {
            // One anonymous record per menu graphic, serialized as-is.
            var rendered = new List<object>();
            // Passing true includes inactive objects, so hidden menu pages are listed too, with
            // activeInHierarchy showing their state.
            foreach (var graphic in Object.FindObjectsOfType<Graphic>(true))
            {
                string path = Hierarchy(graphic.transform);
                // A graphic is kept if it sits under a MenuPage or its path contains "Cursor" or
                // "Version" in any letter case. All other graphics are skipped.
                bool menu = graphic.GetComponentInParent<MenuPage>()
                    || path.IndexOf("Cursor", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || path.IndexOf("Version", System.StringComparison.OrdinalIgnoreCase) >= 0;
                if (!menu) { continue; }
                // Each as-cast yields null for other graphic types. The null-conditional chains
                // below then write null fields instead of throwing.
                TMP_Text text = graphic as TMP_Text;
                RawImage raw = graphic as RawImage;
                Image image = graphic as Image;
                // The texture field prefers a RawImage texture and falls back to an Image sprite's
                // texture. The face colour is read only for text with a shared font material.
                rendered.Add(new
                {
                    path,
                    type = graphic.GetType().Name,
                    activeInHierarchy = graphic.gameObject.activeInHierarchy,
                    color = graphic.color.ToString(),
                    texture = raw?.texture?.name ?? image?.sprite?.texture?.name,
                    sprite = image?.sprite?.name,
                    material = graphic.material?.name,
                    faceColor = text && text.fontSharedMaterial ? text.fontSharedMaterial.GetColor(TMPro.ShaderUtilities.ID_FaceColor).ToString() : null,
                    text = text ? text.name : null,
                });
            }
            // Lists every AudioClip Unity has loaded, including clips not used in the scene.
            // Ordinal sorting keeps the list order the same from run to run.
            var clipNames = new List<string>();
            foreach (var clip in Resources.FindObjectsOfTypeAll<AudioClip>()) { clipNames.Add(clip.name); }
            clipNames.Sort(System.StringComparer.Ordinal);

            // A second pass over the same clips keeps only those the catalog reports as owned,
            // adding their format, load state and runtime memory size.
            var owned = new List<object>();
            foreach (var clip in Resources.FindObjectsOfTypeAll<AudioClip>())
            {
                if (!Plugin.Instance.Catalog.IsOwned(clip)) { continue; }
                owned.Add(new
                {
                    name = clip.name,
                    length = clip.length,
                    samples = clip.samples,
                    channels = clip.channels,
                    loadType = clip.loadType.ToString(),
                    loadState = clip.loadState.ToString(),
                    runtimeBytes = Profiler.GetRuntimeMemorySizeLong(clip)
                });
            }

            var sources = new List<object>();
            foreach (var source in Object.FindObjectsOfType<AudioSource>(true))
            {
                // Because && binds tighter than ||, a source is skipped when it has no clip, or
                // when its clip is not owned and it has no MusicBinding. So owned clips and bound
                // music sources are both listed.
                if (!source.clip || !Plugin.Instance.Catalog.IsOwned(source.clip) && !source.GetComponent<Audio.MusicBinding>()) { continue; }
                sources.Add(new
                {
                    path = Hierarchy(source.transform),
                    originalClip = source.clip.name,
                    isPlaying = source.isPlaying,
                    loop = source.loop,
                    volume = source.volume,
                    pitch = source.pitch,
                    spatialBlend = source.spatialBlend,
                    mixerGroup = source.outputAudioMixerGroup?.name
                });
            }

            // Counts loaded materials whose name ends with " (VBR)", matched case-sensitively.
            int themedMaterials = 0;
            foreach (var material in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (material.name.EndsWith(" (VBR)", System.StringComparison.Ordinal)) { themedMaterials++; }
            }

            // The folder sits under the BepInEx config path, and CreateDirectory does nothing if
            // it already exists. Each F8 press overwrites inventory.json.
            string directory = Path.Combine(Paths.ConfigPath, "BribeZa-diagnostics");
            Directory.CreateDirectory(directory);
            string output = Path.Combine(directory, "inventory.json");
            // The catalog's rule count, unique file count, play hits and per-rule hit counts are
            // serialized as the catalog returns them.
            File.WriteAllText(output, JsonConvert.SerializeObject(new
            {
                gameVersion = Application.version,
                unity = Application.unityVersion,
                rules = Plugin.Instance.Catalog.RuleCount,
                owned = Plugin.Instance.Catalog.UniqueFileCount,
                hits = Plugin.Instance.Catalog.PlayHits,
                hitRules = Plugin.Instance.Catalog.HitCounts,
                themedMaterials,
                renderedGraphics = rendered,
                sources,
                ownedClips = owned,
                audioClips = clipNames,
            }, Formatting.Indented));
            Plugin.Instance.InfoLog("UI/audio inventory saved: " + output);
        }
    }

    /// <summary>
    /// Registers the plugin under Id and Version, and BepInProcess limits loading to the named
    /// executable.
    /// </summary>
    [BepInPlugin(Id, "BribeZa", Version)]
    [BepInProcess("REPO.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Id = "voyager.repo.bribeza";
        public const string Version = "0.1.3";
        /// <summary>
        /// Each entry is bound in Awake under the Features or Development section, and each
        /// defaults to on except the two Development switches.
        /// </summary>
        internal ConfigEntry<bool> Effects, Music, Logo, Theme, Diagnostics, SelfTest, MoonArt, RainbowLaser, RainbowStaffLaser, DarkFountainBeam, EndermanAppearance, CopperGolemRugrat, CashoutCoolerModel, ArcticLaptopModel, ArcticComputerModel, ArcticPhoneModel, FortniteChestModel, SledgeHammerModel, WizardCauldronBoxModel, ManorClownModel, ManorPaintingArt, IPhoneMapDevice, IPhoneMapInterface;
        internal Audio.ClipCatalog Catalog;
        internal string ModDirectory = "";
        Harmony harmony;
        /// <summary>
        /// The SettingChanged handler sets these dirty flags and Update clears them. quitting
        /// becomes true only when the application is closing.
        /// </summary>
        bool settingsDirty, inventoryIconDirty, cashoutCoolerDirty, arcticLaptopDirty, arcticComputerDirty, arcticPhoneDirty, fortniteChestDirty, sledgeHammerDirty, wizardCauldronBoxDirty, manorClownDirty, manorPaintingDirty, iPhoneMapDirty, quitting;

        /// <summary>
        /// Set first in Awake so other classes can reach the catalog and the logging helpers.
        /// </summary>
        internal static Plugin Instance { get; private set; }

        void Awake()
        {
            Instance = this;
            // The folder holding the plugin assembly, passed to ThemePalette.Load.
            ModDirectory = Path.GetDirectoryName(Info.Location);
            Effects = Config.Bind("Features", "SoundEffects", true, "Replace mapped sound effects with per-rule pitch. Keep game routing, position and source lifecycle.");
            Music = Config.Bind("Features", "Music", true, "Replace mapped main-menu/lobby music and play the developer-room loop through the game's music mixer.");
            Logo = Config.Bind("Features", "Logo", true, "Use the custom main-menu logo. Does not disable seasonal decorations.");
            Theme = Config.Bind("Features", "GreenTheme", true, "Apply the green theme to identified menu controls and cursor, preserving warning and disabled states.");
            MoonArt = Config.Bind("Features", "HalloweenMoonArt", true, "Use custom main-menu Halloween moon and approval/disapproval faces. Preserve event behavior.");
            RainbowLaser = Config.Bind("Features", "RainbowBeamerLaser", true, "Smoothly cycle Beamer beam colors through the rainbow every second.");
            RainbowStaffLaser = Config.Bind("Features", "RainbowWizardStaffLaser", true, "Cycle staff rainbow every three seconds idle, every second while firing; synchronized beam, jewel and particles.");
            DarkFountainBeam = Config.Bind("Features", "DarkFountainBeam", true, "Use the outlined black-and-white beam and neon-blue muzzle particles for the Photon Blaster and C.A.R.T. Laser.");
            EndermanAppearance = Config.Bind("Features", "EndermanAppearance", true, "Use the Enderman model and textures from the local Minecraft Java 1.21.11 client for Thin Man.");
            CopperGolemRugrat = Config.Bind("Features", "CopperGolemRugrat", true, "Use the local Minecraft Java 1.21.11 Copper Golem model, health-based oxidation, animation and character sounds for Rugrat. Preserve native gameplay.");
            CashoutCoolerModel = Config.Bind("Features", "CashoutCoolerModel", true, "Use the sideways Cashout terminal, held glow sequence and scoped audio for the Arctic Sample Cooler Wide.");
            ArcticLaptopModel = Config.Bind("Features", "ArcticLaptopModel", true, "Use the supplied ASUS ROG Strix Scar 17 model for the Arctic Laptop, preserving native colliders and gameplay.");
            ArcticComputerModel = Config.Bind("Features", "ArcticComputerModel", true, "Use the supplied gaming PC tower for the Arctic Computer, preserving native colliders and gameplay.");
            ArcticPhoneModel = Config.Bind("Features", "ArcticPhoneModel", true, "Use the supplied white iPhone 4s for the Arctic Phone, preserving native hitboxes, ringing, vibration and pickup behavior.");
            FortniteChestModel = Config.Bind("Features", "FortniteChestModel", true, "Use the supplied Fortnite chest, gold smoke/glow, treasure light and positional ambient loop for the regular Arctic Sample Cooler, preserving its native hitbox. SoundEffects also controls the loop.");
            SledgeHammerModel = Config.Bind("Features", "SledgeHammerModel", true, "Use the supplied intact Sledge Hammer model, fitted to the native grip and head collider.");
            WizardCauldronBoxModel = Config.Bind("Features", "WizardCauldronBoxModel", true, "Use the Minecraft grass block for the Wizard Cauldron Box shell.");
            ManorClownModel = Config.Bind("Features", "ManorClownModel", true, "Use the supplied Balatro Joker bust for the Manor Clown.");
            ManorPaintingArt = Config.Bind("Features", "ManorPaintingArt", true, "Use the supplied photo on the Manor Painting canvas.");
            IPhoneMapDevice = Config.Bind("Features", "IPhoneMapDevice", true, "Use the glacier-blue iPhone for the handheld map, preserving native controls, audio and gameplay.");
            IPhoneMapInterface = Config.Bind("Features", "IPhoneMapInterface", true, "Use the portrait Maps interface and fading top blur on the handheld map. Preserve discovery, markers and shop/offline states.");
            Diagnostics = Config.Bind("Development", "Diagnostics", false, "Write bounded clip-hit diagnostics and a UI inventory on F8. Not required for normal play.");
            SelfTest = Config.Bind("Development", "RunAudioProbe", false, "Development only: run a positional/loop audio probe in the main menu, then turn this off. No gameplay changes.");
            // Any change sets settingsDirty. A change to a specific switch also sets that
            // feature's own flag. Changing Effects marks the cashout cooler as well, and both map
            // switches share one flag. The handler only records the change, so several changes
            // before the next frame lead to one refresh per feature.
            Config.SettingChanged += (_, change) => { settingsDirty = true; if (ReferenceEquals(change.ChangedSetting, DarkFountainBeam)) { inventoryIconDirty = true; } if (ReferenceEquals(change.ChangedSetting, CashoutCoolerModel) || ReferenceEquals(change.ChangedSetting, Effects)) { cashoutCoolerDirty = true; } if (ReferenceEquals(change.ChangedSetting, ArcticLaptopModel)) { arcticLaptopDirty = true; } if (ReferenceEquals(change.ChangedSetting, ArcticComputerModel)) { arcticComputerDirty = true; } if (ReferenceEquals(change.ChangedSetting, ArcticPhoneModel)) { arcticPhoneDirty = true; } if (ReferenceEquals(change.ChangedSetting, FortniteChestModel)) { fortniteChestDirty = true; } if (ReferenceEquals(change.ChangedSetting, SledgeHammerModel)) { sledgeHammerDirty = true; } if (ReferenceEquals(change.ChangedSetting, WizardCauldronBoxModel)) { wizardCauldronBoxDirty = true; } if (ReferenceEquals(change.ChangedSetting, ManorClownModel)) { manorClownDirty = true; } if (ReferenceEquals(change.ChangedSetting, ManorPaintingArt)) { manorPaintingDirty = true; } if (ReferenceEquals(change.ChangedSetting, IPhoneMapDevice) || ReferenceEquals(change.ChangedSetting, IPhoneMapInterface)) { iPhoneMapDirty = true; } };

            // The catalog and moon art are created, the lab component added and the palette loaded
            // before Harmony patches are applied, so these objects exist before any patched method
            // runs.
            Catalog = new Audio.ClipCatalog(this);
            Visuals.HalloweenMoonArt.Load();
            gameObject.AddComponent<Development.LabSession>();
            Visuals.ThemePalette.Load(ModDirectory);
            harmony = new Harmony(Id);
            harmony.PatchAll(typeof(Plugin).Assembly);
            // Hooks scene loads and quitting. OnDestroy removes both handlers.
            SceneManager.sceneLoaded += SceneLoaded;
            Application.quitting += Quitting;
            // Asset loading that spans frames runs in Initialize, so Awake returns without waiting
            // for it.
            StartCoroutine(Initialize());
            Logger.LogInfo("BribeZa " + Version + ": fresh implementation; Unity " + Application.unityVersion + ". Assets: " + ModDirectory);
        }

        IEnumerator Initialize()
        {
            // Yielding these IEnumerators runs each as a nested coroutine, so the bootstrap and
            // discovery below start only after both audio loads have finished.
            yield return Catalog.Load();
            yield return Audio.CopperGolemAudio.Load();
            Visuals.VisualTheme.Bootstrap();
            Visuals.HalloweenMoonArt.Discover();
            Audio.MusicBinding.Discover();
            // The probe runs only if RunAudioProbe was on at startup. Turning it on later needs F9
            // with Diagnostics enabled.
            if (SelfTest.Value) { StartCoroutine(Audio.DevelopmentProbe.Run()); }
        }

        /// <summary>
        /// Each scene load starts its own refresh coroutine, so loading two scenes in a row runs
        /// discovery twice.
        /// </summary>
        void SceneLoaded(Scene scene, LoadSceneMode mode) { StartCoroutine(RefreshScene()); }
        IEnumerator RefreshScene()
        {
            // Waits one frame so objects the new scene creates during its first frame are present
            // when the theme, moon art and music bindings search for them.
            yield return null;
            Visuals.VisualTheme.Bootstrap();
            Visuals.HalloweenMoonArt.Discover();
            Audio.MusicBinding.Discover();
        }

        void Update()
        {
            // Any setting change refreshes the theme and moon art, whichever switch changed.
            if (settingsDirty) { settingsDirty = false; Visuals.VisualTheme.Refresh(); Visuals.HalloweenMoonArt.Refresh(); }
            if (inventoryIconDirty) { inventoryIconDirty = false; Visuals.PhotonInventoryIcon.Refresh(); }
            if (cashoutCoolerDirty) { cashoutCoolerDirty = false; Visuals.CashoutCooler.Refresh(); }
            if (arcticLaptopDirty) { arcticLaptopDirty = false; Visuals.ArcticLaptopModel.Refresh(); }
            if (arcticComputerDirty) { arcticComputerDirty = false; Visuals.ArcticComputerModel.Refresh(); }
            if (arcticPhoneDirty) { arcticPhoneDirty = false; Visuals.ArcticPhoneModel.Refresh(); }
            if (fortniteChestDirty) { fortniteChestDirty = false; Visuals.FortniteChestModel.Refresh(); }
            if (sledgeHammerDirty) { sledgeHammerDirty = false; Visuals.SledgeHammerModel.Refresh(); }
            if (wizardCauldronBoxDirty) { wizardCauldronBoxDirty = false; Visuals.WizardCauldronBoxModel.Refresh(); }
            if (manorClownDirty) { manorClownDirty = false; Visuals.ManorClownModel.Refresh(); }
            if (manorPaintingDirty) { manorPaintingDirty = false; Visuals.ManorPaintingArt.Refresh(); }
            if (iPhoneMapDirty) { iPhoneMapDirty = false; Visuals.IPhoneMapDevice.Refresh(); }
            // F6 rereads the config file from disk. A failed reload is logged as a warning instead
            // of being thrown. The log line states that sound-map and asset edits need a restart.
            if (Input.GetKeyDown(KeyCode.F6)) { try { Config.Reload(); Logger.LogInfo("Reloaded settings. Feature switches apply live; restart for sound-map/asset edits."); } catch (System.Exception e) { Logger.LogWarning("Settings reload failed: " + e.Message); } }
            // F8 and F9 are checked each frame but do nothing unless Diagnostics is on.
            if (Diagnostics.Value && Input.GetKeyDown(KeyCode.F8)) { DevelopmentDiagnostics.WriteInventory(); }
            if (Diagnostics.Value && Input.GetKeyDown(KeyCode.F9)) { StartCoroutine(Audio.DevelopmentProbe.Run()); }
        }

        internal void InfoLog(string message) { Logger.LogInfo(message); }
        internal void Warn(string message) { Logger.LogWarning(message); }
        /// <summary>
        /// Raised by Application.quitting and read in OnDestroy.
        /// </summary>
        void Quitting() { quitting = true; }

        /// <summary>
        /// Removes the event handlers and Harmony patches first, so no patched code or hook runs
        /// during teardown.
        /// </summary>
        void OnDestroy()
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            Application.quitting -= Quitting;
            harmony?.UnpatchSelf();
            // When the plugin is destroyed while the game keeps running, music and theme are put
            // back and the inventory icon is refreshed. This step is skipped when the application
            // is closing.
            if (!quitting)
            {
                Audio.MusicBinding.RestoreAll();
                Visuals.VisualTheme.RestoreAll();
                Visuals.PhotonInventoryIcon.Refresh();
            }
            // Disposal runs whether or not the game is quitting, releasing what each feature
            // holds. The null-conditional on Catalog matches the one on harmony above.
            Visuals.PhotonInventoryIcon.Dispose();
            Visuals.CashoutCooler.Dispose();
            Visuals.ArcticLaptopModel.Dispose();
            Visuals.ArcticComputerModel.Dispose();
            Visuals.ArcticPhoneModel.Dispose();
            Visuals.FortniteChestModel.Dispose();
            Visuals.SledgeHammerModel.Dispose();
            Visuals.WizardCauldronBoxModel.Dispose();
            Visuals.ManorClownModel.Dispose();
            Visuals.ManorPaintingArt.Dispose();
            Visuals.IPhoneMapDevice.Dispose();
            Audio.PlayerDeathSignal.Dispose();
            Catalog?.Dispose();
            Visuals.HalloweenMoonArt.Dispose();
            Visuals.RainbowBeamerCharge.Dispose();
            Visuals.RainbowEmissionTextures.Dispose();
            Visuals.ThinManAppearance.Dispose();
            Visuals.RugratAppearance.Dispose();
            Audio.CopperGolemAudio.Dispose();
        }
    }
}
