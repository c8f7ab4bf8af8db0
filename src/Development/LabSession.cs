/*
 * Runs a developer sandbox level on top of the single-player game and puts the run state back
 * afterwards. Enter copies run and stats fields, opens an in-memory save, builds catalogs of
 * valuables, shop items and enemy setups, then loads the recording level. Once that level is
 * generated, Populate lays out one sample of each catalog entry, and SpawnEnemy places enemies in
 * the arena. Every frame, Update keeps the player invincible and stamina full while in the lab,
 * toggles the panel with F10, and calls Restore on returning to the menu. Command-line flags enter
 * the lab automatically, run one scripted check that logs its results, then leave.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using BribeZa.Visuals;
using Object = UnityEngine.Object;

namespace BribeZa.Development
{
    /// <summary>
    /// Instance is overwritten in every Awake, so the last component created is the one reached
    /// through it; Active is static and so is shared by all instances.
    /// </summary>
    internal sealed class LabSession : MonoBehaviour
    {
        internal static LabSession Instance;
        internal static bool Active;
        /// <summary>
        /// Both toggles start on, but they only take effect while InMap is true.
        /// </summary>
        internal bool Invincible = true, InfiniteStamina = true;
        internal LabMap Map;
        /// <summary>
        /// Busy is set while Populate spawns samples, and AutoCheck will not start until it clears.
        /// HalloweenEnemies is read once at the start of each SpawnEnemy call.
        /// </summary>
        internal bool Panel, Busy, HalloweenEnemies;
        internal string Status = "Ready", Search = "";
        internal readonly List<PrefabRef> Valuables = new();
        internal readonly List<Item> Items = new();
        internal readonly List<EnemySetup> Enemies = new();
        /// <summary>
        /// Destroyed objects stay in these lists as Unity-null entries, which is why most queries
        /// filter with x =&gt; x; Monsters holds the root object of each enemy.
        /// </summary>
        internal readonly List<GameObject> Spawned = new(), Monsters = new();
        /// <summary>
        /// Maps StatsManager instance fields to the copies taken by Snapshot, which Restore writes
        /// back.
        /// </summary>
        readonly Dictionary<FieldInfo, object> snapshot = new();
        /// <summary>
        /// The controller whose DebugEnergy flag is currently forced on, plus that flag's value
        /// before it was forced, so it can be handed back.
        /// </summary>
        PlayerController staminaPlayer;
        bool originalDebugEnergy;
        /// <summary>
        /// levelsCompleted and the private loadLevel and saveLevel of RunManager, saved before
        /// entering and written back in Restore.
        /// </summary>
        int oldLevel, oldLoad, oldSave;
        readonly bool variantTest = System.Environment.GetCommandLineArgs().Contains("--vbr-lab-variant-test");
        readonly bool dummyTest = System.Environment.GetCommandLineArgs().Contains("--vbr-lab-dummy-test");
        readonly bool beamerTest = System.Environment.GetCommandLineArgs().Contains("--vbr-lab-beamer-test");
        readonly bool golemTest = System.Environment.GetCommandLineArgs().Contains("--vbr-lab-golem-test");
        /// <summary>
        /// Set by any of the test flags, including the plain --vbr-lab-test flag, which runs the
        /// general check in AutoCheck.
        /// </summary>
        readonly bool autoTest = System.Environment.GetCommandLineArgs().Any(x => x == "--vbr-lab-test" || x == "--vbr-lab-variant-test" || x == "--vbr-lab-dummy-test" || x == "--vbr-lab-beamer-test" || x == "--vbr-lab-golem-test");
        /// <summary>
        /// autoStarted makes the automatic Enter happen only once per session, and autoChecked does
        /// the same for AutoCheck.
        /// </summary>
        bool autoStarted, autoChecked;
        /// <summary>
        /// True only when the sandbox is active and the current level is the recording level, which
        /// is the level Enter loads.
        /// </summary>
        internal static bool InMap => Active && RunManager.instance && RunManager.instance.levelCurrent == RunManager.instance.levelRecording;
        void Awake()
        {
            Instance = this;
            // These two tests set runInBackground so the game keeps updating when its window is
            // not focused.
            if (beamerTest || golemTest) Application.runInBackground = true;
            gameObject.AddComponent<LabConsole>();
        }
        /// <summary>
        /// All of these must hold, so Enter and Restore wait until the main menu level is generated
        /// and its menu objects exist, not merely until the level changes.
        /// </summary>
        internal static bool AtMainMenu => RunManager.instance && RunManager.instance.levelCurrent == RunManager.instance.levelMainMenu &&
            LevelGenerator.Instance && LevelGenerator.Instance.Generated && MainMenuOpen.instance && MenuPageMain.instance;

        void Update()
        {
            UpdateStamina();
            // Restore returns early when Active is false and also clears Active, so returning to
            // the menu triggers it only once.
            if (Active && AtMainMenu) Restore();
            if (Input.GetKeyDown(KeyCode.F10) && (AtMainMenu || InMap)) Panel = !Panel;
            if (autoTest && AtMainMenu && !autoStarted)
            {
                autoStarted = true;
                Enter();
            }
            // Everything below needs a generated lab map.
            if (!InMap || !LevelGenerator.Instance.Generated) return;
            // Invincibility is renewed every frame for 0.3 s, so it runs out shortly after the
            // toggle is turned off or the player leaves the lab.
            if (Invincible && PlayerAvatar.instance && PlayerAvatar.instance.playerHealth)
                PlayerAvatar.instance.playerHealth.InvincibleSet(.3f);
            // AutoCheck needs Map, and it must wait until Populate has finished placing samples.
            if (autoTest && !autoChecked && !Busy && Map)
            {
                autoChecked = true;
                StartCoroutine(AutoCheck());
            }
        }

        /// <summary>
        /// Forces stamina on only for the current controller while in the lab, and gives the
        /// original flag back when the lab is left, the toggle goes off or the controller changes.
        /// </summary>
        void UpdateStamina()
        {
            PlayerController player = PlayerController.instance;
            bool shouldBoost = InMap && InfiniteStamina && player;

            if (staminaPlayer)
            {
                // Before releasing a controller that no longer qualifies, its own earlier
                // DebugEnergy value is written back to it.
                if (!shouldBoost || staminaPlayer != player)
                {
                    staminaPlayer.DebugEnergy = originalDebugEnergy;
                    staminaPlayer = null;
                }
            }

            if (!shouldBoost || player == null) return;
            // The original value is recorded only when a controller is first taken over; recording
            // it on later frames would store the forced true value instead.
            if (!staminaPlayer)
            {
                staminaPlayer = player;
                originalDebugEnergy = player.DebugEnergy;
            }

            player.DebugEnergy = true;
            // Energy is refilled to its starting value every frame, not just once.
            player.EnergyCurrent = player.EnergyStart;
        }

        void OnDestroy()
        {
            // Gives the flag back if this component is destroyed while still holding a controller.
            if (staminaPlayer) staminaPlayer.DebugEnergy = originalDebugEnergy;
        }

        /// <summary>
        /// The flags are checked in a fixed order: golem, beamer, dummy, then variant. Only when
        /// none of them is set does the general sequence below run, logging each result and then
        /// leaving the lab.
        /// </summary>
        IEnumerator AutoCheck()
        {
            if (golemTest) { yield return LabCopperGolemCheck.Run(this); yield break; }
            if (beamerTest) { yield return LabBeamerCheck.Run(this); yield break; }
            if (dummyTest) { yield return DummyCheck(); yield break; }
            if (variantTest) { yield return VariantCheck(); yield break; }
            yield return new WaitForSeconds(2);
            // Walkie-talkies are counted twice, 12 s apart; the log line reports whether the two
            // counts match.
            int walkiesBefore = Object.FindObjectsOfType<ItemWalkieTalkie>().Length;
            yield return new WaitForSeconds(12);
            int walkiesAfter = Object.FindObjectsOfType<ItemWalkieTalkie>().Length;
            Plugin.Instance.InfoLog($"LAB WALKIE CHECK: before={walkiesBefore}; after={walkiesAfter}; stable={walkiesBefore == walkiesAfter}");
            Plugin.Instance.InfoLog($"LAB CHECK: rooms={Map.Rooms.Count}, valuables={Valuables.Count}, items={Items.Count}, enemies={Enemies.Count}, physicalSamples={Spawned.Count(x => x)}, extractions={Object.FindObjectsOfType<ExtractionPoint>().Length}, navmesh={NavMesh.SamplePosition(Map.Arena, out _, 3, -1)}");
            foreach (LabMap.Room room in Map.Rooms)
            {
                // Casts a ray from 2 units above each room entry, 6 units down, against the
                // Default layer only, to confirm the room has a floor.
                bool floor = Physics.Raycast(room.Entry + Vector3.up * 2, Vector3.down, out _, 6, LayerMask.GetMask("Default"));
                bool nav = NavMesh.SamplePosition(room.Entry, out _, 3, -1);
                Plugin.Instance.InfoLog($"LAB ROOM CHECK: {room.Name}; floor={floor}; navmesh={nav}");
            }
            NavMeshPath path = new NavMeshPath();
            // Both entries are snapped to the navmesh within 3 units. The route counts only when
            // the path from Rooms[0] to Rooms[4] is complete, so at least five rooms are needed.
            bool route = NavMesh.SamplePosition(Map.Rooms[0].Entry, out NavMeshHit a, 3, -1) && NavMesh.SamplePosition(Map.Rooms[4].Entry, out NavMeshHit b, 3, -1) && NavMesh.CalculatePath(a.position, b.position, -1, path) && path.status == NavMeshPathStatus.PathComplete;
            Plugin.Instance.InfoLog("LAB ROUTE CHECK: hub to enemy room=" + route);
            GameObject battery = Spawned.FirstOrDefault(x => x && x.GetComponentInChildren<ItemBattery>());
            if (battery)
            {
                // Objects that exist before the battery is drained are recorded, so a replacement
                // is any Spawned entry that is new since then and has the same name.
                var before = new HashSet<GameObject>(Spawned);
                string batteryName = battery.name;
                battery.GetComponentInChildren<ItemBattery>().SetBatteryLife(0);
                yield return new WaitForSeconds(3);
                var replacement = Spawned.FirstOrDefault(x => x && !before.Contains(x) && x.name == batteryName);
                // Logs -1 as the charge when no replacement was found.
                Plugin.Instance.InfoLog($"LAB RESTOCK CHECK: empty tool replaced={replacement != null}; fresh charge={(replacement ? replacement.GetComponentInChildren<ItemBattery>().batteryLife : -1f)}");
            }
            GameObject valuableSample = Spawned.FirstOrDefault(x => x && x.GetComponent<ValuableObject>());
            if (valuableSample)
            {
                var before = new HashSet<GameObject>(Spawned);
                string sampleName = valuableSample.name;
                // Destroys the valuable through its PhysGrabObject, then waits 3 s before checking
                // Spawned for a new object with the same name.
                valuableSample.GetComponent<PhysGrabObject>().DestroyPhysGrabObject();
                yield return new WaitForSeconds(3);
                bool replaced = Spawned.Any(x => x && !before.Contains(x) && x.name == sampleName);
                Plugin.Instance.InfoLog($"LAB RESTOCK CHECK: destroyed valuable replaced={replaced}");
            }
            // Picks the first setup whose name contains "Thin", ignoring case, and falls back to
            // the first setup. If Enemies is empty, thin is null and no enemy is spawned.
            EnemySetup thin = Enemies.FirstOrDefault(x => x.name.IndexOf("Thin", StringComparison.OrdinalIgnoreCase) >= 0) ?? Enemies.FirstOrDefault();
            if (thin) yield return SpawnEnemy(thin);
            yield return new WaitForSeconds(8);
            Plugin.Instance.InfoLog($"LAB CHECK: active enemies={Monsters.Count(x => x)}, player={PlayerAvatar.instance.transform.position}, status={Status}");
            ClearEnemies();
            // Index 1 is the second extraction point when sorted by z position.
            ActivateExtraction(1);
            yield return new WaitForSeconds(8);
            foreach (ExtractionPoint point in Object.FindObjectsOfType<ExtractionPoint>())
                Plugin.Instance.InfoLog($"LAB EXTRACTION CHECK: {point.transform.position}; state={AccessTools.Field(typeof(ExtractionPoint), "currentState").GetValue(point)}");
            // Saves under the lab's in-memory save name, then logs how many writes LabSaveGuard
            // counted as blocked.
            StatsManager.instance.SaveGame("VBR_LAB_MEMORY_ONLY");
            Plugin.Instance.InfoLog("LAB SAVE CHECK: blocked writes=" + LabSaveGuard.Blocked);
            // Moves the player back to the first room before leaving the lab.
            Travel(0); yield return new WaitForSeconds(2);
            Exit();
        }

        IEnumerator DummyCheck()
        {
            yield return new WaitForSeconds(2);
            LabDummy dummy = Map.Dummy;
            // The fixture is kept inactive while its collider and HurtCollider are set up, so its
            // first overlap already uses these settings.
            GameObject fixture = new GameObject("VBR dummy weapon fixture");
            fixture.SetActive(false);
            fixture.transform.position = dummy.transform.position + Vector3.up * 1.7f;
            fixture.AddComponent<BoxCollider>().size = Vector3.one * .8f;
            HurtCollider hurt = fixture.AddComponent<HurtCollider>();
            hurt.enemyKill = false; hurt.enemyStun = false; hurt.enemyDamage = 25;
            hurt.enemyDamageCooldown = .2f; hurt.playerLogic = false; hurt.physLogic = false;
            fixture.SetActive(true);
            // The 0.6 s window is three times the 0.2 s damage cooldown.
            yield return new WaitForSeconds(.6f);
            fixture.SetActive(false);
            Plugin.Instance.InfoLog($"LAB DUMMY CHECK: weapon overlap hits={dummy.Hits}; last={dummy.LastDamage}; total={dummy.TotalDamage}; hasHealth={dummy.Target.GetComponent<EnemyHealth>() != null}");
            // Hits the dummy for 2000 directly through EnemyHealth, then checks that this damage
            // was recorded and that the target object is still active.
            dummy.Target.GetComponent<EnemyHealth>().Hurt(2000, Vector3.forward);
            Plugin.Instance.InfoLog($"LAB DUMMY CHECK: lethal hit recorded={dummy.LastDamage == 2000}; survives={dummy.Target.gameObject.activeInHierarchy}");
            dummy.Reset();
            // The second pass only stuns and does no damage. Reset runs first, so the hit and
            // damage counts below cover this pass alone.
            hurt.enemyDamage = 0;
            hurt.enemyStun = true;
            fixture.SetActive(true);
            yield return new WaitForSeconds(.4f);
            fixture.SetActive(false);
            Plugin.Instance.InfoLog($"LAB DUMMY CHECK: stun hits={dummy.Hits}; damage={dummy.TotalDamage}");
            Object.Destroy(fixture);
            dummy.Reset();
            Plugin.Instance.InfoLog($"LAB DUMMY CHECK: reset={dummy.Hits == 0 && dummy.TotalDamage == 0}; position={dummy.transform.position}");
            Exit();
            // Waits up to 40 s of real time for the main menu, so the returned flag is false on a
            // timeout, and then quits the application.
            float deadline = Time.realtimeSinceStartup + 40;
            while (!AtMainMenu && Time.realtimeSinceStartup < deadline) yield return null;
            Plugin.Instance.InfoLog("LAB DUMMY CHECK complete; returned=" + AtMainMenu);
            Application.Quit();
        }

        IEnumerator VariantCheck()
        {
            yield return new WaitForSeconds(2);
            // Three setups times two variants gives six spawn and clear rounds. A setup missing
            // from the catalog is logged and skipped.
            foreach (string name in new[] { "Enemy - Gnome", "Enemy - Animal", "Enemy - Head" })
                foreach (bool halloween in new[] { false, true })
                {
                    EnemySetup setup = Enemies.FirstOrDefault(x => x.name == name);
                    if (!setup) { Plugin.Instance.Warn("LAB VARIANT CHECK missing setup: " + name); continue; }
                    HalloweenEnemies = halloween;
                    yield return SpawnEnemy(setup);
                    yield return new WaitForSeconds(4);
                    // Counts every EnemyGnomeVoice stored in a field of any script under a live
                    // monster. A voice counts as mapped when LabEnemyVariant.Owner returns a
                    // variant with the same Halloween value.
                    int roots = Monsters.Count(x => x), voices = 0, mapped = 0;
                    foreach (GameObject root in Monsters.Where(x => x))
                        foreach (MonoBehaviour script in root.GetComponentsInChildren<MonoBehaviour>(true))
                        {
                            if (!script) continue;
                            // GetDeclaredFields returns only fields declared on the concrete type,
                            // so fields inherited from a base class are not searched.
                            foreach (FieldInfo field in AccessTools.GetDeclaredFields(script.GetType()))
                                if (field.FieldType == typeof(EnemyGnomeVoice) && field.GetValue(script) is EnemyGnomeVoice voice)
                                {
                                    voices++;
                                    LabEnemyVariant owner = LabEnemyVariant.Owner(voice);
                                    if (owner && owner.Halloween == halloween) mapped++;
                                }
                        }
                    // scopeRestored checks that LabEnemyEventScope.Override has no value once the
                    // spawn has finished.
                    Plugin.Instance.InfoLog($"LAB VARIANT CHECK: {name}; halloween={halloween}; roots={roots}; voices={voices}; mapped={mapped}; scopeRestored={!LabEnemyEventScope.Override.HasValue}");
                    ClearEnemies();
                    yield return new WaitForSeconds(1);
                }
            Exit();
            float deadline = Time.realtimeSinceStartup + 40;
            while (!AtMainMenu && Time.realtimeSinceStartup < deadline) yield return null;
            Plugin.Instance.InfoLog("LAB VARIANT CHECK complete; returned=" + AtMainMenu);
            Application.Quit();
        }

        internal void ActivateExtraction(int index)
        {
            // Points are sorted by z position so that an index always refers to the same point. An
            // index past the end of the array does nothing, and Status stays unchanged.
            ExtractionPoint[] points = Object.FindObjectsOfType<ExtractionPoint>().OrderBy(x => x.transform.position.z).ToArray();
            if (index >= points.Length) return;
            points[index].OnClick();
            Status = $"Requested extraction {index + 1}. Native locks and sequence apply.";
        }

        /// <summary>
        /// Works only from the single-player main menu. Snapshot runs before ResetProgress, so the
        /// values captured are the real run values. Active is set before the level change so that
        /// InMap becomes true as soon as the recording level loads.
        /// </summary>
        internal void Enter()
        {
            if (!AtMainMenu || Active || GameManager.Multiplayer()) { Status = "Enter from the single-player main menu."; return; }
            try
            {
                Snapshot();
                Active = true;
                SemiFunc.MainMenuSetSingleplayer();
                RunManager.instance.ResetProgress();
                StatsManager.instance.SaveFileCreate("VBR_LAB_MEMORY_ONLY", true);
                BuildCatalogs();
                Panel = false;
                Status = "Loading developer room...";
                RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.Recording);
            }
            catch (Exception ex) { Plugin.Instance.Warn("Lab entry failed: " + ex); Restore(); Status = ex.Message; }
        }

        void BuildCatalogs()
        {
            Items.Clear(); Valuables.Clear(); Enemies.Clear();
            // Only physical shop items with a valid prefab are kept, sorted by item name.
            Items.AddRange(StatsManager.instance.itemDictionary.Values
                .Where(x => x && x.physicalItem && x.prefab != null && x.prefab.IsValid())
                .OrderBy(x => x.itemName));
            List<PrefabRef> references = new();
            // Collects valuable lists of every size from the loaded presets and from each level's
            // presets, skipping null lists.
            foreach (LevelValuables pack in Resources.LoadAll<LevelValuables>("ScriptableObjects"))
                foreach (List<PrefabRef> list in new[] { pack.tiny, pack.small, pack.medium, pack.big, pack.wide, pack.tall, pack.veryTall })
                    if (list != null) references.AddRange(list);
            foreach (Level level in RunManager.instance.levels)
                foreach (LevelValuables pack in level.ValuablePresets)
                    foreach (List<PrefabRef> list in new[] { pack.tiny, pack.small, pack.medium, pack.big, pack.wide, pack.tall, pack.veryTall })
                        if (list != null) references.AddRange(list);
            // Duplicates are removed by ResourcePath, keeping the first seen, and the rest are
            // sorted by prefab name. Example: the same vase listed in two levels appears once.
            Valuables.AddRange(references.Where(x => x != null && x.IsValid()).GroupBy(x => x.ResourcePath).Select(x => x.First()).OrderBy(x => x.PrefabName));
            // Combines the three difficulty lists and the loaded setups, keeps only setups that
            // have spawn objects, removes duplicate references and sorts by name.
            Enemies.AddRange(EnemyDirector.instance.enemiesDifficulty1.Concat(EnemyDirector.instance.enemiesDifficulty2)
                .Concat(EnemyDirector.instance.enemiesDifficulty3).Concat(Resources.LoadAll<EnemySetup>("ScriptableObjects"))
                .Where(x => x && x.spawnObjects != null && x.spawnObjects.Count > 0).Distinct().OrderBy(x => x.name));
            Plugin.Instance.InfoLog($"Lab catalog: {Valuables.Count} valuables, {Items.Count} physical shop items, {Enemies.Count} enemy setups.");
        }

        internal IEnumerator Populate()
        {
            Busy = true;
            while (InMap && !LevelGenerator.Instance.Generated) yield return null;
            if (!InMap || !Map) { Busy = false; yield break; }
            // Drops destroyed entries from the item manager's list before new samples are added to
            // the scene.
            ItemManager.instance.spawnedItems.RemoveAll(x => !x);
            // Row 1 holds valuables and row 2 holds items, with one sample and its label placed
            // per frame to spread the load.
            for (int index = 0; index < Valuables.Count; index++)
            {
                SpawnSample(Valuables[index], Map.SamplePosition(1, index), Quaternion.identity);
                Map.SampleLabel(1, index, ArcticLaptopModel.DisplayName(Valuables[index].PrefabName));
                yield return null;
            }
            for (int index = 0; index < Items.Count; index++)
            {
                SpawnSample(Items[index].prefab, Map.SamplePosition(2, index), Items[index].spawnRotationOffset);
                Map.SampleLabel(2, index, Items[index].itemName);
                yield return null;
            }
            Busy = false;
            Status = "Room ready. F10 opens the developer controls.";
            Plugin.Instance.InfoLog("LAB READY: " + Status);
        }

        /// <summary>
        /// Returns null and sets Status on failure, including a missing prefab. When restock is
        /// true and the map has a Restock component, the new object is registered with its home
        /// slot, found by matching ResourcePath in the catalogs. Valuables are checked before
        /// items.
        /// </summary>
        internal GameObject SpawnSample(PrefabRef reference, Vector3 position, Quaternion rotation, bool restock = true)
        {
            try
            {
                GameObject prefab = reference.Prefab;
                if (!prefab) throw new InvalidOperationException("Missing prefab " + reference.ResourcePath);
                GameObject created = Object.Instantiate(prefab, position, rotation);
                Spawned.Add(created);
                if (restock && Map && Map.Restock)
                {
                    int valuableIndex = Valuables.FindIndex(x => x.ResourcePath == reference.ResourcePath);
                    int itemIndex = Items.FindIndex(x => x.prefab.ResourcePath == reference.ResourcePath);
                    if (valuableIndex >= 0) Map.Restock.Register(created, reference, Map.SamplePosition(1, valuableIndex), rotation);
                    else if (itemIndex >= 0) Map.Restock.Register(created, reference, Map.SamplePosition(2, itemIndex), rotation);
                }
                return created;
            }
            catch (Exception ex) { Status = "Could not spawn " + reference.PrefabName; Plugin.Instance.Warn(Status + ": " + ex); return null; }
        }

        internal IEnumerator SpawnEnemy(EnemySetup setup)
        {
            // Refuses to spawn when more than 11 spawned enemies are still alive, so at most 12
            // exist at a time.
            if (!InMap || !Map || !LevelGenerator.Instance.Generated) yield break;
            if (Monsters.Count(x => x) >= 12) { Status = "Clear enemies before spawning more (limit 12)."; yield break; }
            LevelGenerator levelGenerator = LevelGenerator.Instance;
            // Existing parents are recorded first, so the new ones are found afterwards as the
            // difference between the two sets.
            HashSet<EnemyParent> before = new HashSet<EnemyParent>(levelGenerator.EnemyParent.GetComponentsInChildren<EnemyParent>(true));
            bool halloween = HalloweenEnemies;
            // The variant scope wraps only the native spawn call, and using disposes it even if
            // EnemySpawn throws.
            try { using (new LabEnemyEventScope(halloween)) levelGenerator.EnemySpawn(setup, Map.Arena); }
            catch (Exception ex) { Status = "Enemy spawn failed: " + setup.name; Plugin.Instance.Warn(Status + ": " + ex); }
            EnemyParent[] parents = levelGenerator.EnemyParent.GetComponentsInChildren<EnemyParent>(true).Where(x => !before.Contains(x)).ToArray();
            // Every new parent gets its variant tag and voices registered before any waiting
            // begins.
            foreach (EnemyParent parent in parents)
            {
                LabEnemyVariant variant = parent.gameObject.AddComponent<LabEnemyVariant>();
                variant.Halloween = halloween;
                variant.RegisterVoices();
            }
            foreach (EnemyParent parent in parents)
            {
                Monsters.Add(parent.gameObject);
                // Waits up to 10 s of real time for the director to list the parent. A parent that
                // times out is destroyed, and its now-null entry in Monsters is ignored by the
                // live counts.
                float deadline = Time.realtimeSinceStartup + 10;
                while (parent && !EnemyDirector.instance.enemiesSpawned.Contains(parent) && Time.realtimeSinceStartup < deadline) yield return null;
                if (!parent) continue;
                if (!EnemyDirector.instance.enemiesSpawned.Contains(parent))
                {
                    Status = "Enemy setup timed out: " + setup.name;
                    Object.Destroy(parent.gameObject);
                    continue;
                }
                Enemy behavior = parent.GetComponentInChildren<Enemy>(true);
                if (behavior) foreach (PlayerAvatar player in GameDirector.instance.PlayerList) behavior.PlayerAdded(player.photonView.ViewID);
                // Forces the first spawn point to the arena through private fields, invokes the
                // private Spawn method, and pauses the spawned timer for 3600.
                AccessTools.Field(typeof(EnemyParent), "firstSpawnPoint").SetValue(parent, Map.ArenaPoint);
                AccessTools.Field(typeof(EnemyParent), "firstSpawnPointUsed").SetValue(parent, false);
                AccessTools.Method(typeof(EnemyParent), "Spawn").Invoke(parent, null);
                parent.SpawnedTimerPause(3600);
                Status = $"Spawned {parent.enemyName}{(halloween ? " (Halloween)" : " (regular)")} in the enemy arena.";
            }
        }

        /// <summary>
        /// Also collects every parent under the level's enemy container, not only the enemies in
        /// Monsters. Each one is removed from the director's spawned list before it is destroyed.
        /// </summary>
        internal void ClearEnemies()
        {
            HashSet<GameObject> targets = new HashSet<GameObject>(Monsters.Where(x => x));
            if (InMap && LevelGenerator.Instance.EnemyParent)
                foreach (EnemyParent parent in LevelGenerator.Instance.EnemyParent.GetComponentsInChildren<EnemyParent>(true)) targets.Add(parent.gameObject);
            foreach (GameObject target in targets)
            {
                if (!target) continue;
                foreach (EnemyParent parent in target.GetComponentsInChildren<EnemyParent>(true)) EnemyDirector.instance.enemiesSpawned.Remove(parent);
                Object.Destroy(target);
            }
            Monsters.Clear(); Status = "Test enemies cleared.";
        }
        /// <summary>
        /// Respawns the player at the chosen room's entry and closes the panel; nothing happens
        /// without a map or a player.
        /// </summary>
        internal void Travel(int room)
        {
            if (!Map || !PlayerAvatar.instance) return;
            PlayerAvatar.instance.Spawn(Map.Rooms[room].Entry, Quaternion.identity, false);
            Panel = false;
        }
        internal void Exit()
        {
            Panel = false;
            RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.MainMenu);
        }

        /// <summary>
        /// Copies dictionaries of int and string values, resizable lists (shallow, into an
        /// ArrayList), and writable primitive or string fields. Fields of any other type are not
        /// captured, so Restore leaves them unchanged.
        /// </summary>
        void Snapshot()
        {
            snapshot.Clear();
            oldLevel = RunManager.instance.levelsCompleted;
            oldLoad = (int)AccessTools.Field(typeof(RunManager), "loadLevel").GetValue(RunManager.instance);
            oldSave = (int)AccessTools.Field(typeof(RunManager), "saveLevel").GetValue(RunManager.instance);
            foreach (FieldInfo field in AccessTools.GetDeclaredFields(typeof(StatsManager)).Where(f => !f.IsStatic))
            {
                object value = field.GetValue(StatsManager.instance);
                if (value is Dictionary<string, int> integers) snapshot[field] = new Dictionary<string, int>(integers);
                else if (value is Dictionary<string, string> strings) snapshot[field] = new Dictionary<string, string>(strings);
                else if (value is IList list && !field.FieldType.IsArray && !list.IsReadOnly && !list.IsFixedSize) snapshot[field] = new ArrayList(list);
                else if (!field.IsInitOnly && (field.FieldType.IsPrimitive || field.FieldType == typeof(string))) snapshot[field] = value;
            }
        }

        /// <summary>
        /// Dictionaries and lists are cleared and refilled in place, so any other holder of the
        /// same object also sees the restored contents. Captured scalars are assigned directly.
        /// After that, all lab state is dropped and Active is cleared.
        /// </summary>
        internal void Restore()
        {
            if (!Active) return;
            foreach (var pair in snapshot)
            {
                if (pair.Value is IDictionary source && pair.Key.GetValue(StatsManager.instance) is IDictionary target) { target.Clear(); foreach (DictionaryEntry entry in source) target[entry.Key] = entry.Value; continue; }
                if (pair.Value is IList sourceList && pair.Key.GetValue(StatsManager.instance) is IList targetList) { targetList.Clear(); foreach (object value in sourceList) targetList.Add(value); continue; }
                pair.Key.SetValue(StatsManager.instance, pair.Value);
            }
            RunManager.instance.levelsCompleted = oldLevel;
            AccessTools.Field(typeof(RunManager), "loadLevel").SetValue(RunManager.instance, oldLoad);
            AccessTools.Field(typeof(RunManager), "saveLevel").SetValue(RunManager.instance, oldSave);
            Spawned.Clear(); Monsters.Clear(); snapshot.Clear();
            Active = false; Busy = false; Map = null;
            Status = "Developer room closed.";
            Plugin.Instance.InfoLog("LAB RESTORED: sandbox closed; in-memory run stats restored.");
        }
    }
}
