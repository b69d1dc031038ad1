/*
 * Registers the plugin, binds the settings for door selection and player targeting, and applies
 * the Harmony patches that attach door triggers and per-player monitors. The monitor reads the
 * static config entries directly, so Awake must run before any patched door or player code uses
 * them. The static LogInfo and IsDebugMode helpers go through the first plugin instance and its
 * log source.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using DarkMist.Patches;
using DarkMist.MonoBehaviors;

namespace DarkMist
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    public class DarkMistBase : BaseUnityPlugin
    {
        /// <summary>
        /// Owns the patches applied in Awake and is identified by the plugin GUID.
        /// </summary>
        private readonly Harmony HarmonyPatch = new Harmony(ModGuid);

        private const string ModGuid = "Melbetor.DarkMist";
        private const string ModName = "Dark Mist";
        private const string ModVersion = "1.1.0";

        public static ConfigEntry<float> ConfigMinDoorDistanceFromPlayers;
        public static ConfigEntry<int> ConfigMinOpenDoorCountToEntrance;
        public static ConfigEntry<float> ConfigMinDistanceFromEntrance;
        public static ConfigEntry<float> ConfigMinDistanceFromOtherPlayers;
        public static ConfigEntry<float> ConfigMinTime;
        public static ConfigEntry<int> ConfigMaxDoorsClosed;

        private static ConfigEntry<bool> DebugMode;

        /// <summary>
        /// Holds the first plugin instance so the static logging helper can reach its log source;
        /// later instances never replace it.
        /// </summary>
        private static DarkMistBase Instance;

        private ManualLogSource LogSource;

        void Awake()
        {
            if(Instance == null)
            {
                Instance = this;
            }

            LogSource = BepInEx.Logging.Logger.CreateLogSource(ModGuid);

            LogSource.LogInfo("Dark Mist is awake");

            ConfigMinDoorDistanceFromPlayers = Config.Bind("DoorSelection", "MinDoorDistanceFromPlayers", 17f, "Minimum distance from players that a door should be before it closes");
            // Compared with the counter shared by all monitors. A value of -1 removes the cap,
            // while 0 stops all closing because the count 0 already meets it.
            ConfigMaxDoorsClosed = Config.Bind("DoorSelection", "MaxDoorsClosed", 5, "Maximum number of doors that can get closed. (use -1 for infinity)");

            // Player needs at least this many open doors away from enterance
            ConfigMinOpenDoorCountToEntrance = Config.Bind("TargetingRequirements", "MinOpenDoorCountToEntrance", 2, "Player's won't be targeted until they're at least this many open doors away from the enterance");
            ConfigMinDistanceFromEntrance = Config.Bind("TargetingRequirements", "MinDistanceFromEntrance", 50f, "Player's won't be targeted until they're at least this far from the enterance");
            ConfigMinDistanceFromOtherPlayers = Config.Bind("TargetingRequirements", "MinDistanceFromOtherPlayers", 17f, "Player's won't be targeted until they're at least this far from other players");
            // Time builds up per player only while all three requirements above hold, and the
            // check is strictly greater-than. With the default of 30, a door closes in the first
            // frame after 30 seconds.
            ConfigMinTime = Config.Bind("TargetingRequirements", "MinTime", 30f, "Player's won't be targeted until they've met the above requirements for this many seconds. each player's timer resets after they're targeted");

            DebugMode = Config.Bind("Debug", "EnableDebugMode", false, "Just a debug mode to help with development");

            // The DoorLock and PlayerControllerB postfixes spawn door frame triggers and player
            // monitors, which read the entries bound above.
            HarmonyPatch.PatchAll(typeof(DarkMistBase));
            HarmonyPatch.PatchAll(typeof(PlayerControllerBPatch));
            HarmonyPatch.PatchAll(typeof(DoorLockPatch));
        }

        /// <summary>
        /// Requires Awake to have run first, because Instance is null until then and the call would
        /// throw.
        /// </summary>
        public static void LogInfo(object data)
        {
            Instance.LogSource.LogInfo(data);
        }

        /// <summary>
        /// Also controls the visible path line, the tinted door-frame cubes and the full sprint
        /// meter.
        /// </summary>
        public static bool IsDebugMode()
        {
            return DebugMode.Value;
        }
    }
}
