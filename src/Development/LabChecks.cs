/*
 * Runs an automated in-game check of the rainbow laser colouring on the Beamer enemy and the
 * wizard staff, and draws the developer-room panel that drives the sandbox. LabBeamerCheck.Run is
 * a coroutine that spawns an enemy through a LabSession, steps each laser frame by frame with its
 * setting switched on, reads back the colour overrides on the line renderers and logs pass flags.
 * It then restores the settings, leaves the sandbox and quits the application. LabConsole reads
 * and writes LabSession state from Unity's immediate-mode GUI every frame, and while its panel is
 * open it keeps the cursor free and player input suspended.
 */
using System;
using System.Collections;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using BribeZa;
using BribeZa.Visuals;

namespace BribeZa.Development
{
#pragma warning disable S6640
    internal static class LabBeamerCheck
    {
        /// <summary>
        /// Coroutine whose results appear only as log lines of true/false flags. It needs a gallery
        /// ValuableWizardStaff already in the scene for the second half, and its last steps exit
        /// the session and call Application.Quit.
        /// </summary>
        internal static IEnumerator Run(LabSession session)
        {
            EnemySetup setup = session.Enemies.FirstOrDefault(x => x.name == "Enemy - Beamer");
            bool old = Plugin.Instance.RainbowLaser.Value;
            bool oldStaff = Plugin.Instance.RainbowStaffLaser.Value;
            // Saving is turned off so the setting toggles below stay in memory; the finally block
            // puts back all three captured values.
            bool save = Plugin.Instance.Config.SaveOnConfigSet;
            Plugin.Instance.Config.SaveOnConfigSet = false;
            try
            {
                // A yield break here still runs the finally block but skips the session exit and
                // quit steps after it.
                if (!setup) { Plugin.Instance.Warn("BEAMER CHECK: missing setup"); yield break; }
                yield return session.SpawnEnemy(setup);
                yield return new WaitForSeconds(2f);
                EnemyBeamer beamer = UnityEngine.Object.FindObjectOfType<EnemyBeamer>();
                if (!beamer) { Plugin.Instance.Warn("BEAMER CHECK: missing enemy"); yield break; }
                // The enemy AI and animator are switched off so the frame loop below alone decides
                // when the animation updates and the laser fires.
                beamer.enabled = false; beamer.anim.enabled = false;
                EnemyHealth health = beamer.GetComponent<EnemyHealth>();
                // The private instancedMaterials list is read by reflection; element 0 is taken as
                // the body material whose emission texture is checked after the loop.
                Material bodyMaterial = ((System.Collections.Generic.List<Material>)AccessTools.Field(typeof(EnemyHealth), "instancedMaterials").GetValue(health))[0];
                bodyMaterial.GetTexture("_EmissionTexture");
                SemiLaser laser = beamer.laser;
                BeamerRainbowLaser binding = laser.GetComponent<BeamerRainbowLaser>();
                // Both line layers are found by child name under enableLaser; a missing child
                // makes Find return null and the GetComponent call throw.
                LineRenderer[] lines = new[] { "Line", "Line Inside" }.Select(x => laser.enableLaser.transform.Find(x).GetComponent<LineRenderer>()).ToArray();
                int id = Shader.PropertyToID("_Color");
                // Shared material colours are captured so the restore step can confirm the
                // material itself was never edited, only overridden per renderer.
                Color[] original = lines.Select(x => x.sharedMaterial.GetColor(id)).ToArray();
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                Color[] first = new Color[lines.Length];
                // tinted starts true and is ANDed every frame, while changed starts false and is
                // ORed, so one dim frame fails the tint and one large shift passes the change
                // test.
                bool changed = false; bool tinted = true;
                Plugin.Instance.RainbowLaser.Value = true;
                for (int frame = 0; frame < 90; frame++)
                {
                    beamer.anim.noseEmission = true;
                    // Update is private, so it is called by reflection right after forcing
                    // noseEmission on.
                    AccessTools.Method(typeof(EnemyBeamerAnim), "Update").Invoke(beamer.anim, null);
                    laser.LaserActive(beamer.transform.position + Vector3.up, beamer.transform.position + Vector3.up + Vector3.forward * 8f, true, 8f, 12f, -1f);
                    yield return null;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        lines[i].GetPropertyBlock(block);
                        Color color = block.GetColor(id);
                        // A component above 1 means an HDR colour; for example (2.4, 0.3, 0.3)
                        // passes and (1, 0.5, 0.5) does not.
                        tinted &= color.maxColorComponent > 1f;
                        // Frame 0 is the reference; each later frame counts as changed when its
                        // RGB lies more than 1 unit from it, e.g. (3,0,0) against (0,3,0) is about
                        // 4.24 apart.
                        if (frame == 0) first[i] = color;
                        else changed |= Vector3.Distance(new Vector3(color.r, color.g, color.b), new Vector3(first[i].r, first[i].g, first[i].b)) > 1f;
                    }
                }
                // The charge emission texture passes only when every pixel is grey, with red,
                // green and blue within 0.001 of each other.
                bool chargeNeutral = ((Texture2D)bodyMaterial.GetTexture("_EmissionTexture")).GetPixels().All(c => Mathf.Abs(c.r - c.g) < .001f && Mathf.Abs(c.g - c.b) < .001f);
                Plugin.Instance.InfoLog("BEAMER EXTRA: " + Extras(laser) + "; chargeNeutral=" + chargeNeutral + "; chargeColor=" + bodyMaterial.GetColor("_EmissionColor"));
                Plugin.Instance.RainbowLaser.Value = false;
                // After the setting is turned off, one manual Update and one frame let the laser
                // drop its override before it is read back.
                AccessTools.Method(typeof(EnemyBeamerAnim), "Update").Invoke(beamer.anim, null);
                yield return null;
                bool restored = true;
                for (int i = 0; i < lines.Length; i++)
                {
                    lines[i].GetPropertyBlock(block);
                    // A layer passes only when its property block holds no _Color and its shared
                    // material colour still equals the one captured before the test.
                    bool pass = !block.HasColor(id) && lines[i].sharedMaterial.GetColor(id) == original[i];
                    restored &= pass;
                    Plugin.Instance.InfoLog("BEAMER RESTORE: layer=" + i + "; empty=" + block.isEmpty + "; override=" + block.HasColor(id) +
                        "; material=" + lines[i].sharedMaterial.GetColor(id) + "; original=" + original[i] + "; pass=" + pass);
                }
                Plugin.Instance.InfoLog("BEAMER CHECK: binding=" + (binding != null) + "; layers=" + lines.Length + "; hdrTint=" + tinted +
                    "; changing=" + changed + "; restored=" + restored);

                ValuableWizardStaff staff = UnityEngine.Object.FindObjectOfType<ValuableWizardStaff>();
                if (staff)
                {
                    Plugin.Instance.RainbowStaffLaser.Value = true;
                    SemiLaser staffLaser = staff.semiLaser;
                    LineRenderer[] staffLines = new[] { "Line", "Line Inside" }.Select(x => staffLaser.enableLaser.transform.Find(x).GetComponent<LineRenderer>()).ToArray();
                    Color[] staffFirst = new Color[2];
                    bool staffTint = true, staffChanged = false;
                    // The staff's own component is disabled so its private laserTimer can be set
                    // by reflection each frame without being overwritten.
                    staff.enabled = false;
                    System.Reflection.FieldInfo timer = AccessTools.Field(typeof(ValuableWizardStaff), "laserTimer");
                    StaffRainbowPhase phase = staff.GetComponent<StaffRainbowPhase>();
                    bool idleRate = false, firingRate = false, backToIdle = false;
                    float lastPhase = phase.Phase; bool continuous = true;
                    for (int frame = 0; frame < 90; frame++)
                    {
                        // The timer is 10 for frames 30 to 59 and 0 otherwise, giving idle, firing
                        // and idle windows of 30 frames each.
                        timer.SetValue(staff, frame >= 30 && frame < 60 ? 10f : 0f);
                        staffLaser.LaserActive(staff.transform.position + Vector3.up, staff.transform.position + Vector3.up + Vector3.forward * 8f,
                            true, 8f, 12f, -1f);
                        yield return null;
                        // Rates are sampled mid-window: one cycle every three seconds while idle
                        // at frames 20 and 80, one per second while firing at frame 50.
                        if (frame == 20) idleRate = Mathf.Abs(phase.CyclesPerSecond - 1f / 3f) < .001f;
                        if (frame == 50) firingRate = Mathf.Abs(phase.CyclesPerSecond - 1f) < .001f;
                        if (frame == 80) backToIdle = Mathf.Abs(phase.CyclesPerSecond - 1f / 3f) < .001f;
                        // Frames 31 and 61 follow the rate switches; the forward step, wrapped
                        // into 0 to 1, must stay under 0.2, so 0.95 to 0.05 gives 0.1 and passes,
                        // while any backward step wraps near 1 and fails.
                        if (frame == 31 || frame == 61) continuous &= Mathf.Repeat(phase.Phase - lastPhase, 1f) < .2f;
                        lastPhase = phase.Phase;
                        for (int i = 0; i < staffLines.Length; i++)
                        {
                            staffLines[i].GetPropertyBlock(block);
                            Color color = block.GetColor(id);
                            staffTint &= color.maxColorComponent > 1f;
                            if (frame == 0) staffFirst[i] = color;
                            else staffChanged |= Vector3.Distance(new Vector3(color.r, color.g, color.b), new Vector3(staffFirst[i].r, staffFirst[i].g, staffFirst[i].b)) > 1f;
                        }
                    }
                    Plugin.Instance.InfoLog("STAFF SPEED: idle=" + idleRate + "; firing=" + firingRate + "; idleAgain=" + backToIdle + "; continuous=" + continuous);
                    // The shared block is reused here to read the staff jewel mesh's emission
                    // override for the log.
                    staff.transform.Find("Object/Mesh/GameObject").GetComponent<MeshRenderer>().GetPropertyBlock(block);
                    ParticleSystemRenderer swirl = staff.transform.Find("Object/Mesh/Staff/Particle Swirl").GetComponent<ParticleSystemRenderer>();
                    MaterialPropertyBlock swirlBlock = new MaterialPropertyBlock();
                    swirl.GetPropertyBlock(swirlBlock, 0);
                    Plugin.Instance.InfoLog("STAFF EXTRA: " + Extras(staffLaser) + "; jewelTexture=" + (block.GetTexture("_EmissionMap") != null) +
                        "; jewelColor=" + block.GetColor("_EmissionColor") + "; swirl=" + swirlBlock.HasColor(id));
                    Plugin.Instance.RainbowStaffLaser.Value = false;
                    yield return null;
                    bool staffRestored = true;
                    foreach (LineRenderer line in staffLines)
                    {
                        line.GetPropertyBlock(block);
                        staffRestored &= !block.HasColor(id);
                    }
                    Plugin.Instance.InfoLog("STAFF CHECK: binding=" + (staffLaser.GetComponent<BeamerRainbowLaser>() != null) + "; layers=" + staffLines.Length +
                        "; hdrTint=" + staffTint + "; changing=" + staffChanged + "; restored=" + staffRestored);
                }
                else Plugin.Instance.Warn("STAFF CHECK: missing gallery staff");
            }
            finally
            {
                // Runs on normal completion and on every early yield break, so the config values
                // never stay at their test settings.
                Plugin.Instance.RainbowLaser.Value = old; Plugin.Instance.RainbowStaffLaser.Value = oldStaff; Plugin.Instance.Config.SaveOnConfigSet = save;
            }
            session.ClearEnemies(); session.Exit();
            // Waits up to 40 real-time seconds for the main menu, then logs whether it arrived and
            // quits either way.
            float deadline = Time.realtimeSinceStartup + 40f;
            while (!LabSession.AtMainMenu && Time.realtimeSinceStartup < deadline) yield return null;
            Plugin.Instance.InfoLog("BEAMER CHECK complete; returned=" + LabSession.AtMainMenu);
            Application.Quit();
        }

        /// <summary>
        /// Counts impact meshes and impact particle renderers, inactive ones included, whose first
        /// material slot carries a _Color override. One block is reused because each
        /// GetPropertyBlock call replaces its contents.
        /// </summary>
        private static string Extras(SemiLaser laser)
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            int meshes = 0, particles = 0;
            foreach (MeshRenderer renderer in laser.hitTransform.GetComponentsInChildren<MeshRenderer>(true))
            { renderer.GetPropertyBlock(block, 0); if (block.HasColor("_Color")) meshes++; }
            foreach (ParticleSystemRenderer renderer in laser.hitParticlesTransform.GetComponentsInChildren<ParticleSystemRenderer>(true))
            { renderer.GetPropertyBlock(block, 0); if (block.HasColor("_Color")) particles++; }
            return "impactMeshes=" + meshes + "; impactParticles=" + particles;
        }
    }

    /// <summary>
    /// Immediate-mode panel for the developer room; it shows only while LabSession.Panel is set and
    /// the game is at the main menu or in the lab map.
    /// </summary>
    internal sealed class LabConsole : MonoBehaviour
    {
        private Vector2 scroll;
        /// <summary>
        /// Selected toolbar index: 0 travel and tools, 1 enemies, 2 valuables, 3 shop items.
        /// </summary>
        private int tab;

        /// <summary>
        /// The unlock and input blocks each last 0.2 seconds and are renewed every frame, so they
        /// hold while the panel is open and lapse about 0.2 seconds after it closes.
        /// </summary>
        private void LateUpdate()
        {
            if (!LabSession.Instance.Panel || (!LabSession.AtMainMenu && !LabSession.InMap)) return;
            if (CursorManager.instance) CursorManager.instance.Unlock(.2f);
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            if (LabSession.InMap && CameraAim.Instance) CameraAim.Instance.OverrideAimStop();
            if (LabSession.InMap && PlayerController.instance) { PlayerController.instance.OverrideDisableTurn(.2f, false); PlayerController.instance.InputDisable(.2f); }
        }

        private void OnGUI()
        {
            LabSession lab = LabSession.Instance;
            // At the main menu a closed panel still shows this corner button, which opens it.
            if (!lab.Panel && LabSession.AtMainMenu && GUI.Button(new Rect(Screen.width - 260, 20f, 240f, 42f), "DEVELOPER ROOM [F10]"))
                lab.Panel = true;
            if (!lab.Panel || (!LabSession.AtMainMenu && !LabSession.InMap)) return;
            // The layout is designed for a 900-pixel-tall screen: 1080 pixels gives a scale of
            // 1.2, and any screen below 630 pixels is held at 0.7.
            float scale = Mathf.Max(.7f, Screen.height / 900f);
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            // Height is capped at 820 and otherwise fits the scaled screen less 40; at 1080 pixels
            // 1080/1.2 - 40 = 860, so the cap of 820 applies.
            GUILayout.BeginArea(new Rect(20f, 20f, 650f, Mathf.Min(820f, Screen.height / scale - 40f)), GUI.skin.box);
            GUILayout.Label("KESTREL'S DEVELOPER ROOM   •   F10 to close");
            // Three states follow: outside the sandbox, loading while the map or level generation
            // is unfinished, and the ready tool tabs.
            if (!LabSession.Active)
            {
                GUILayout.Label("Single-player sandbox • five connected rooms • normal saves protected");
                if (GUILayout.Button("ENTER DEVELOPER ROOM", GUILayout.Height(48f))) lab.Enter();
            }
            else if (!lab.Map || !LevelGenerator.Instance.Generated)
            {
                GUILayout.Label("Loading the lab...");
                if (GUILayout.Button("RETURN TO MAIN MENU")) lab.Exit();
            }
            else
            {
                tab = GUILayout.Toolbar(tab, new[] { "Travel / Tools", "Enemies", "Valuables", "Shop Items" });
                if (tab == 0)
                {
                    for (int i = 0; i < lab.Map.Rooms.Count; i++)
                        if (GUILayout.Button("GO TO " + lab.Map.Rooms[i].Name, GUILayout.Height(34f))) lab.Travel(i);
                    lab.Invincible = GUILayout.Toggle(lab.Invincible, "Invincibility (sandbox only)");
                    lab.InfiniteStamina = GUILayout.Toggle(lab.InfiniteStamina, "Infinite stamina (sandbox only)");
                    if (GUILayout.Button("Reset test dummy")) lab.Map.Dummy.Reset();
                    if (GUILayout.Button("Heal player")) PlayerAvatar.instance.playerHealth.Heal(10000, false);
                    if (GUILayout.Button("Clear test enemies")) lab.ClearEnemies();
                    if (GUILayout.Button("Activate central extraction")) lab.ActivateExtraction(0);
                    if (GUILayout.Button("Activate extraction lab")) lab.ActivateExtraction(1);
                    // The button is drawn before Busy is tested, so it always appears but clicks
                    // are ignored while the lab is busy. Restock entries and all live spawned
                    // samples are cleared before Populate starts again.
                    if (GUILayout.Button("Respawn gallery and shop samples") && !lab.Busy)
                    { lab.Map.Restock.Clear(); foreach (GameObject sample in lab.Spawned) if (sample) Destroy(sample); lab.Spawned.Clear(); lab.StartCoroutine(lab.Populate()); }
                    if (GUILayout.Button("RETURN TO MAIN MENU", GUILayout.Height(40f))) lab.Exit();
                }
                else
                {
                    if (tab == 1) lab.HalloweenEnemies = GUILayout.Toggle(lab.HalloweenEnemies, "Halloween event enemies");
                    if (tab == 1) GUILayout.Label(lab.HalloweenEnemies ? "Next spawn: Halloween variant (where available)." : "Next spawn: regular enemy.");
                    lab.Search = GUILayout.TextField(lab.Search);
                    GUILayout.Label(tab == 1 ? "Spawns in the enemy arena. Use Travel to enter it." : "Spawn an extra sample in front of the player.");
                    scroll = GUILayout.BeginScrollView(scroll, GUILayout.Height(470f));
                    if (tab == 1)
                        foreach (EnemySetup enemy in lab.Enemies.Where(x => Match(x.name, lab.Search)))
                        { if (GUILayout.Button("SPAWN " + enemy.name)) lab.StartCoroutine(lab.SpawnEnemy(enemy)); }
                    else if (tab == 2)
                        foreach (PrefabRef valuable in lab.Valuables.Where(x => Match(ArcticLaptopModel.DisplayName(x.PrefabName), lab.Search) || Match(x.PrefabName, lab.Search)))
                        { if (GUILayout.Button(ArcticLaptopModel.DisplayName(valuable.PrefabName))) lab.SpawnSample(valuable, Ahead(), Quaternion.identity, true); }
                    else
                        foreach (Item item in lab.Items.Where(x => Match(x.itemName, lab.Search)))
                        { if (GUILayout.Button(item.itemName)) lab.SpawnSample(item.prefab, Ahead(), item.spawnRotationOffset, true); }
                    GUILayout.EndScrollView();
                }
            }
            GUILayout.Label(lab.Status);
            GUILayout.EndArea();
        }
        /// <summary>
        /// Case-insensitive substring match; an empty search returns index 0 and so lists every
        /// entry.
        /// </summary>
        private static bool Match(string text, string search) { return text.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0; }
        /// <summary>
        /// Spawn point three units in front of the player and one unit up.
        /// </summary>
        private static Vector3 Ahead() { return PlayerAvatar.instance.transform.position + PlayerAvatar.instance.transform.forward * 3f + Vector3.up; }
    }
#pragma warning restore S6640
}
