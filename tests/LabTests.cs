// The developer room and the lab's automated checks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BribeZa.Development;
using BribeZa.Visuals;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BribeZa.Tests;

/// <summary>
/// Drives the lab session through its panel, keyboard and direct calls, and checks both what the
/// sandbox contains and that leaving it restores the state it replaced.
/// </summary>
public class LabTests
{
    static LabSession Lab => LabSession.Instance;

    /// <summary>
    /// Clicks a labelled control, then ticks once so its handler runs.
    /// </summary>
    static void Click(string label) { EngineLoop.Click(label); EngineLoop.Tick(); }

    /// <summary>
    /// Ticks until done holds or the frame budget, 1200 by default, runs out, then asserts once,
    /// appending the lab status to the failure message.
    /// </summary>
    static void Until(Func<bool> done, string what, int frames = 1200)
    {
        for (int i = 0; i < frames && !done(); i++) EngineLoop.Tick();
        Assert.True(done(), what + "; status: " + Lab.Status);
    }

    static void EnterLab()
    {
        Lab.Enter();
        Until(() => Lab.Status.StartsWith("Room ready"), "lab ready");
    }

    static void Leave()
    {
        Lab.Exit();
        // Leaving is complete only when the session is inactive and the main menu is showing.
        Until(() => !LabSession.Active && LabSession.AtMainMenu, "back at the menu");
    }

    /// <summary>
    /// Counts enemy parents including inactive ones, so spawned enemies count before they are
    /// enabled.
    /// </summary>
    static int Enemies() => LevelGenerator.Instance.EnemyParent.GetComponentsInChildren<EnemyParent>(true).Length;

    [Fact]
    public void PanelOpensAtTheMenuEntersTheLabDrivesItAndReturnRestoresTheRunStats()
    {
        using var game = new Game();
        StatsManager stats = StatsManager.instance;
        Dictionary<string, int> runStats = stats.runStats;
        // Marks the run state so the test can tell that entering cleared it and leaving brought
        // back the same dictionary with its contents.
        runStats["marker"] = 7;
        stats.saveFileCurrent = "my save";
        RunManager.instance.levelsCompleted = 3;
        // F10 toggles the panel at the menu; the menu button opens it as well.
        game.Press(KeyCode.F10);
        Assert.True(Lab.Panel);
        game.Press(KeyCode.F10);
        Assert.False(Lab.Panel);
        Click("DEVELOPER ROOM [F10]");
        Assert.True(Lab.Panel);
        Click("ENTER DEVELOPER ROOM");
        Until(() => Lab.Status == "Room ready. F10 opens the developer controls.", "lab ready");

        Assert.True(LabSession.InMap);
        Assert.Equal(new[] { "CENTRAL HUB", "VALUABLES GALLERY", "ALL SHOP ITEMS", "EXTRACTION LAB", "ENEMY ARENA" }, Lab.Map.Rooms.Select(r => r.Name));
        // Five rooms are joined by four passage volumes, and every room volume is a trigger on the
        // RoomVolume layer.
        Assert.Equal(4, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Passage room volume"));
        Assert.All(Lab.Map.Rooms, room => Assert.True(room.Volume.GetComponent<BoxCollider>().isTrigger && room.Volume.gameObject.layer == LayerMask.NameToLayer("RoomVolume")));
        Assert.NotNull(GameObject.Find("Truck bay floor"));
        Assert.Equal(12, Lab.Valuables.Count);
        Assert.Equal(5, Lab.Items.Count);
        // Eighteen physical samples are spawned, two of them walkie-talkies.
        Assert.Equal(18, Lab.Spawned.Count(x => x));
        Assert.Equal(2, Lab.Spawned.Count(x => x && x.GetComponent<ItemWalkieTalkie>()));
        // Entering empties the same dictionary instance and resets levels completed to 0.
        Assert.Empty(runStats);
        Assert.Equal(0, RunManager.instance.levelsCompleted);

        game.Press(KeyCode.F10);
        Click("GO TO ENEMY ARENA");
        // Travel puts the player exactly at the arena's entry point and closes the panel.
        Assert.Equal(Lab.Map.Rooms[4].Entry, PlayerAvatar.instance.transform.position);
        Assert.False(Lab.Panel);

        game.Press(KeyCode.F10);
        Click("Enemies");
        // The event category and a search filter are set through the panel before spawning; the
        // spawned enemy carries the Halloween variant flag.
        EngineLoop.Click("Halloween event enemies");
        EngineLoop.Type("GNOME");
        Click("SPAWN Enemy - Gnome");
        Until(() => Lab.Status.StartsWith("Spawned"), "enemy spawned");
        Assert.Equal("Spawned Gnome (Halloween) in the enemy arena.", Lab.Status);
        Assert.True(Lab.Monsters.Single().GetComponent<LabEnemyVariant>().Halloween);

        // Objects that existed before are remembered, so only the two new spawns are compared.
        var samples = Lab.Spawned.ToHashSet();
        Click("Valuables");
        EngineLoop.Type("diamond");
        Click(ArcticLaptopModel.DisplayName("Valuable Diamond"));
        Click("Shop Items");
        EngineLoop.Type("hammer");
        Click("Sledge Hammer");
        Assert.Equal(new[] { "Valuable Diamond(Clone)", "Item Melee Sledge Hammer(Clone)" }, Lab.Spawned.Except(samples).Select(x => x.name));
        // New objects appear three units in front of the player and one unit up.
        Vector3 ahead = PlayerAvatar.instance.transform.position + PlayerAvatar.instance.transform.forward * 3f + Vector3.up;
        Assert.Equal(ahead, Lab.Spawned.Except(samples).First().transform.position);

        Click("Travel / Tools");
        PlayerAvatar.instance.playerHealth.health = 10;
        Click("Heal player");
        Assert.Equal(100, PlayerAvatar.instance.playerHealth.health);
        // Forty damage is dealt to the dummy so the reset can be seen to bring its hits back to
        // zero.
        Lab.Map.Dummy.Hit(40);
        Click("Reset test dummy");
        Assert.Equal(0, Lab.Map.Dummy.Hits);
        Click("Clear test enemies");
        game.Frames(1);
        Assert.Equal(0, Enemies());
        Assert.Equal("Test enemies cleared.", Lab.Status);
        // The extraction point farthest along z is the lab's one and must become Active.
        Click("Activate extraction lab");
        Assert.StartsWith("Requested extraction 2.", Lab.Status);
        Assert.Equal(ExtractionPoint.State.Active, Object.FindObjectsOfType<ExtractionPoint>().OrderBy(x => x.transform.position.z).Last().currentState);

        Click("RETURN TO MAIN MENU");
        Until(() => !LabSession.Active, "restored");
        Assert.True(LabSession.AtMainMenu);
        Assert.Equal("Developer room closed.", Lab.Status);
        // Leaving restores the identical dictionary, the save name and the completed level count,
        // and logs the restore line.
        Assert.Same(runStats, stats.runStats);
        Assert.Equal(7, runStats["marker"]);
        Assert.Equal("my save", stats.saveFileCurrent);
        Assert.Equal(3, RunManager.instance.levelsCompleted);
        Assert.True(game.Logged("LAB RESTORED: sandbox closed; in-memory run stats restored."));
    }

    [Fact]
    public void EnteringIsRefusedOutsideTheReadyMenuAndSavesAreBlockedOnlyInside()
    {
        using var game = new Game();
        StatsManager stats = StatsManager.instance;
        // Blocked is a running counter, so it is compared with the value read before each step.
        int blocked = LabSaveGuard.Blocked;
        stats.SaveGame("outside");
        Assert.Contains("outside", stats.saveFiles);
        Assert.Equal(blocked, LabSaveGuard.Blocked);

        // Without the main menu page, entering is refused and nothing becomes active; showing the
        // menu again makes entry possible.
        Object.DestroyImmediate(MenuPageMain.instance.gameObject);
        Lab.Enter();
        Assert.False(LabSession.Active);
        Assert.Equal("Enter from the single-player main menu.", Lab.Status);
        GameWorld.ShowMainMenu();
        game.Frames(2);

        EnterLab();
        // Clearing the status shows the refusal message is written again when Enter is called
        // while already inside.
        Lab.Status = "";
        Lab.Enter();
        Assert.Equal("Enter from the single-player main menu.", Lab.Status);
        // Save, save-file write and delete are each blocked once: the counter rises by three, no
        // save is written and the list keeps only "outside".
        int written = stats.savesWritten;
        stats.SaveGame("inside");
        stats.SaveFileSave();
        stats.SaveFileDelete("outside");
        Assert.Equal(blocked + 3, LabSaveGuard.Blocked);
        Assert.Equal(written, stats.savesWritten);
        Assert.Equal(new[] { "outside" }, stats.saveFiles);
        Leave();
    }

    [Fact]
    public void AnyLevelChangeFromTheGeneratedLabGoesToTheMenuUncompleted()
    {
        using var game = new Game();
        EnterLab();
        // A level change requested inside the lab lands on the main menu without counting a
        // completed level.
        RunManager.instance.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
        Assert.Same(RunManager.instance.levelMainMenu, RunManager.instance.levelCurrent);
        Assert.Equal(0, RunManager.instance.levelsCompleted);
        Until(() => !LabSession.Active && LabSession.AtMainMenu, "back at the menu");
    }

    [Fact]
    public void SpentSamplesAreReplacedAtTheirSlot()
    {
        using var game = new Game();
        EnterLab();
        GameObject valuable = Lab.Spawned.First(x => x.GetComponent<ValuableObject>());
        GameObject tool = Lab.Spawned.First(x => x.GetComponent<ItemBattery>());
        GameObject hammer = Lab.Spawned.First(x => x.GetComponent<ItemMelee>());
        Vector3 home = valuable.transform.position;
        var samples = Lab.Spawned.ToHashSet();
        // Each sample is spent a different way: the valuable destroyed, the battery drained and
        // the hammer marked used.
        valuable.GetComponent<PhysGrabObject>().DestroyPhysGrabObject();
        tool.GetComponent<ItemBattery>().SetBatteryLife(0);
        hammer.GetComponent<ItemMelee>().currentState = ItemMelee.State.Used;
        game.Frames(120);

        GameObject[] fresh = Lab.Spawned.Except(samples).ToArray();
        Assert.Equal(new[] { valuable.name, tool.name, hammer.name }.OrderBy(x => x), fresh.Select(x => x.name).OrderBy(x => x));
        // The new valuable sits exactly where the old one was, and the new battery is fully
        // charged.
        Assert.Equal(home, fresh.Single(x => x.name == valuable.name).transform.position);
        Assert.Equal(100, fresh.Single(x => x.name == tool.name).GetComponent<ItemBattery>().batteryLife);
        game.Frames(120);
        // After 120 more frames there are still just three new objects, so replacements are not
        // replaced again.
        Assert.Equal(3, Lab.Spawned.Except(samples).Count());
        Leave();
    }

    [Fact]
    public void TwelveEnemiesAtMostUntilCleared()
    {
        using var game = new Game();
        EnterLab();
        EnemySetup gnome = Lab.Enemies.Single(x => x.name == "Enemy - Gnome");
        // Thirteen spawn coroutines start at once; twelve enemies result and the status reports
        // the limit.
        for (int i = 0; i < 13; i++) Lab.StartCoroutine(Lab.SpawnEnemy(gnome));
        game.Frames(2);
        Assert.Equal(12, Enemies());
        Assert.Equal("Clear enemies before spawning more (limit 12).", Lab.Status);
        // Every spawned enemy must have its enable object active.
        Assert.All(Lab.Monsters, x => Assert.True(x.GetComponentInChildren<EnemyParent>().EnableObject.activeSelf));
        Lab.ClearEnemies();
        game.Frames(1);
        // Once cleared, a single spawn succeeds again.
        Lab.StartCoroutine(Lab.SpawnEnemy(gnome));
        game.Frames(2);
        Assert.Equal(1, Enemies());
        Leave();
    }

    [Fact]
    public void GenericCheckRunsItsLinesThenReturnsToTheMenuWithoutQuitting()
    {
        string dir = Directory.CreateTempSubdirectory("bribeza-lab").FullName;
        try
        {
            // Runs the example with the lab check flag for 3000 frames and returns its combined
            // output.
            string output = Game.RunExample(dir, "--frames", "3000", "--vbr-lab-test");
            string[] expected =
            {
                "LAB WALKIE CHECK: before=2; after=2; stable=True",
                "LAB CHECK: rooms=5, valuables=12, items=5, enemies=6, physicalSamples=18, extractions=2, navmesh=True",
                "LAB ROUTE CHECK: hub to enemy room=True",
                "LAB RESTOCK CHECK: empty tool replaced=True; fresh charge=100",
                "LAB RESTOCK CHECK: destroyed valuable replaced=True",
                "LAB CHECK: active enemies=1, player=(-10.00, 1.00, -18.00), status=Spawned Thin Man (regular) in the enemy arena.",
                "LAB EXTRACTION CHECK: (0.00, 0.00, 32.00); state=Active",
                "LAB SAVE CHECK: blocked writes=1",
                "LAB RESTORED: sandbox closed; in-memory run stats restored.",
                "Ran 3000 frames.\n",
            };
            // Each expected line must appear somewhere in the output; the last one includes its
            // newline.
            Assert.All(expected, line => Assert.Contains(line, output));
            // One room check line per room, five in all, each reporting a floor and navmesh.
            Assert.Equal(5, output.Split('\n').Count(line => line.Contains("LAB ROOM CHECK") && line.EndsWith("floor=True; navmesh=True")));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void GolemCheckWritesPassingResultsAndCapturesThenQuits()
    {
        string dir = Directory.CreateTempSubdirectory("bribeza-lab").FullName;
        try
        {
            string golem = Path.Combine(dir, "golem");
            // The golem check writes results.json and capture images under the given folder, then
            // the game quits.
            string output = Game.RunExample(dir, "--frames", "6000", "--vbr-lab-golem-test", "--vbr-golem-output=" + golem);
            Assert.Contains("GOLEM CHECK complete; returned=True", output);
            Assert.Contains("(the game quit)", output);
            JArray results = JArray.Parse(File.ReadAllText(Path.Combine(golem, "results.json")));
            // Seventy-four results are recorded, and the list of names whose pass is false must be
            // empty.
            Assert.Equal(74, results.Count);
            Assert.Empty(results.Where(r => !(bool)r["pass"]).Select(r => (string)r["name"]));
            Assert.All(new[] { "idle", "walk", "throw", "carry", "hurt-stage-3", "health-0", "native-carry" }, name => Assert.True(File.Exists(Path.Combine(golem, name + ".png")), name));

            // A check that fails inside a nested step is recorded, and the run still returns and quits.
            string blocked = Path.Combine(dir, "blocked");
            // A directory occupying the hurt-stage-0.png path makes writing that capture fail,
            // which must show up as a failed "fixture exception" result.
            Directory.CreateDirectory(Path.Combine(blocked, "hurt-stage-0.png"));
            output = Game.RunExample(dir, "--frames", "6000", "--vbr-lab-golem-test", "--vbr-golem-output=" + blocked);
            Assert.Contains("GOLEM CHECK complete; returned=True", output);
            Assert.Contains("(the game quit)", output);
            Assert.Contains(JArray.Parse(File.ReadAllText(Path.Combine(blocked, "results.json"))), r => (string)r["name"] == "fixture exception" && !(bool)r["pass"]);
        }
        finally { Directory.Delete(dir, true); }
    }
}
