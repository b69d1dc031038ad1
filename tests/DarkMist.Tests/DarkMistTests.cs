using System.IO;
using System.Linq;
using BepInEx.Configuration;
using DarkMist.Example;
using DarkMist.MonoBehaviors;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace DarkMist.Tests
{
    // The plugin and its patches are process-wide: it is loaded once, and the tests of this class run one at a time.
    public class DarkMistTests
    {
        private const string ConfigPath = "BepInEx/config/Melbetor.DarkMist.cfg";
        /// <summary>
        /// This runs on first use of the class, so the cfg file is written before the
        /// BaseUnityPlugin constructor reads it.
        /// </summary>
        private static readonly DarkMistBase Plugin = LoadWithConfigFile();

        // A fresh level and the default settings for each test, but MinTime, which the cfg file sets to 5.
        public DarkMistTests()
        {
            var plugin = Plugin.gameObject;
            // FindObjectsOfType returns a copied array, so destroying objects inside the loop does
            // not disturb it. Every GameObject has a Transform, so this reaches every object
            // except the plugin's. Invokes left by destroyed objects are dropped by Time.Step when
            // they fall due.
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject != plugin))
            {
                UnityEngine.Object.Destroy(t.gameObject);
            }
            DarkMistBase.ConfigMinDoorDistanceFromPlayers.Value = 17;
            DarkMistBase.ConfigMaxDoorsClosed.Value = 5;
            DarkMistBase.ConfigMinOpenDoorCountToEntrance.Value = 2;
            DarkMistBase.ConfigMinDistanceFromEntrance.Value = 50;
            DarkMistBase.ConfigMinDistanceFromOtherPlayers.Value = 17;
            DebugMode.Value = false;
            // The new managers' Awake takes over both Instance properties from the destroyed ones.
            Level.Build();
        }

        /// <summary>
        /// Bind returns the entry already held under this section and key, so every get reaches one
        /// entry; only the first call creates it, with false.
        /// </summary>
        private static ConfigEntry<bool> DebugMode => Plugin.Config.Bind("Debug", "EnableDebugMode", false, "");

        private static DarkMistBase LoadWithConfigFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, "[TargetingRequirements]\nMinTime = 5\n");
            return Level.LoadPlugin();
        }

        private static DoorLock[] Corridor(params float[] doorXs) => doorXs.Select(Level.SpawnDoor).ToArray();

        // Runs the level for some seconds of game time and tells which doors are closed, by their x.
        private static float[] ClosedAfter(float seconds, DoorLock[] doors)
        {
            // Float steps of 0.1 add up inexactly, so ClosedAfter(5) runs about 50 frames,
            // possibly one more.
            for (float t = 0; t < seconds; t += 0.1f)
            {
                Time.Step(0.1f);
            }
            return doors.Where(d => !Level.IsOpen(d)).Select(d => d.transform.position.x).ToArray();
        }

        [Fact]
        public void LoadingThePluginBindsItsSettingsAndPatchesTheGame()
        {
            Assert.Equal(5f, DarkMistBase.ConfigMinTime.Value);
            // The stub writes the file only when a key is first bound, and later Value sets do not
            // rewrite it, so this reads the value as it was at bind time.
            Assert.Contains("MinDistanceFromEntrance = 50", File.ReadAllText(ConfigPath));

            var door = Level.SpawnDoor(10);
            var frame = UnityEngine.Object.FindObjectsOfType<DoorFrameCollider>().Single();
            Assert.Same(door, frame.Door);
            Assert.Equal(door.transform.position, frame.transform.position);
            // (0.2, 3, 2) times 1.2 is (0.24, 3.6, 2.4); SpawnDoor sets both values before it adds
            // DoorLock.
            Assert.Equal(door.transform.localScale * 1.2f, frame.transform.localScale);
            Assert.NotNull(Level.SpawnPlayer(0).GetComponent<PlayerPathHomeMonitor>());
        }

        [Fact]
        public void ClosesOneDoorBehindALonePlayerOnceMinTimeHasPassed()
        {
            var doors = Corridor(10, 20, 30, 40, 50);
            Level.SpawnPlayer(60);

            Assert.Empty(ClosedAfter(5, doors));
            // ClosedAfter counts on from earlier calls: no door is closed by 5 s, the MinTime from
            // the cfg file, and exactly one is closed by 6.5 s.
            Assert.Single(ClosedAfter(1.5f, doors));
        }

        [Theory]
        [InlineData("too few open doors", 0)]
        [InlineData("too short a path", 0)]
        [InlineData("a living player near", 0)]
        [InlineData("a dead player near", 1)]
        [InlineData("a player outside near", 1)]
        [InlineData("the player dead", 0)]
        public void TargetingRequirementsKeepEveryDoorOpen(string unmet, int closed)
        {
            var doors = Corridor(10, 20, 30);
            var player = Level.SpawnPlayer(60);
            DarkMistBase.ConfigMinOpenDoorCountToEntrance.Value = 3;
            DarkMistBase.ConfigMinDistanceFromEntrance.Value = 60;
            // The stub path from x 60 to the entrance is 60 long and has the three doors on it, so
            // both limits are just met; 3 s is under MinTime, so no door closes yet.
            ClosedAfter(3, doors);

            // Every requirement has held for 3 s; now one of them fails, or seems to.
            player.isPlayerDead = unmet == "the player dead";
            if (unmet.EndsWith("near"))
            {
                var other = Level.SpawnPlayer(50);
                other.isPlayerDead = unmet.Contains("dead");
                other.isInsideFactory = !unmet.Contains("outside");
            }
            DarkMistBase.ConfigMinOpenDoorCountToEntrance.Value = unmet == "too few open doors" ? 4 : 3;
            DarkMistBase.ConfigMinDistanceFromEntrance.Value = unmet == "too short a path" ? 61 : 60;

            // A count of 4 or a length of 61 puts that requirement just out of reach; a dead or
            // outside player at 50 is expected not to count, so one door still closes within the 7
            // s total.
            Assert.Equal(closed, ClosedAfter(4, doors).Length);
        }

        [Fact]
        public void NeverClosesADoorNearAnotherPlayer()
        {
            var doors = Corridor(10, 20, 40);
            Level.SpawnPlayer(60);
            Level.SpawnPlayer(15);

            // Doors 10 and 20 lie 5 from the player at 15, inside the 17 set in the constructor;
            // door 40 lies 25 from that player and 20 from the one at 60.
            Assert.Equal(new[] { 40f }, ClosedAfter(15, doors));
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(-1, 4)]
        public void MaxDoorsClosedCapsTheDoorsClosed(int maxDoorsClosed, int closed)
        {
            DarkMistBase.ConfigMaxDoorsClosed.Value = maxDoorsClosed;
            var doors = Corridor(10, 20, 30, 40, 50);
            Level.SpawnPlayer(60);

            Assert.Equal(closed, ClosedAfter(25, doors).Length);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DebugModeGivesFullStaminaAndShowsThePathAndTheDoorFrames(bool debug)
        {
            DebugMode.Value = debug;
            var doors = Corridor(10, 20);
            var player = Level.SpawnPlayer(60);
            player.isSprinting = true;
            ClosedAfter(1, doors);

            // The stub's Update drains 0.1 per second of sprinting, so without debug mode the
            // meter is about 0.9 after 1 s.
            Assert.Equal(debug, player.sprintMeter == 1f);
            Assert.All(UnityEngine.Object.FindObjectsOfType<DoorFrameCollider>(), f => Assert.Equal(debug, (bool)f.GetComponent<MeshRenderer>()));
            var line = player.GetComponent<LineRenderer>();
            // The cast uses Object's bool operator, so a missing component also reads as false.
            Assert.Equal(debug, (bool)line);
            if (debug)
            {
                Assert.Equal(2, line.positionCount);
                // The stub's CalculatePath gives only start and end, so the line runs from the
                // entrance at x 0 to the player at 60, both raised by 0.5.
                Assert.Equal(new Vector3(0, 0.5f, 0), line.GetPosition(0));
                Assert.Equal(new Vector3(60, 0.5f, 0), line.GetPosition(1));
            }
        }
    }
}
