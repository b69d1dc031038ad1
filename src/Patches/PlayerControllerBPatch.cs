/*
 * Adds a path monitor to a player object once a client connects to it, and in debug mode refills
 * that player's sprint meter after each Update.
 */
using HarmonyLib;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;
using DarkMist.MonoBehaviors;

namespace DarkMist.Patches
{
    [HarmonyPatch(typeof(PlayerControllerB))]
    internal class PlayerControllerBPatch
    {
        [HarmonyPatch("ConnectClientToPlayerObject")]
        [HarmonyPostfix]
        static void PatchConnectClientToPlayerObject(PlayerControllerB __instance)
        {
            // Added to every connected player object, not only the local one, so each player gets
            // its own monitor.
            __instance.gameObject.AddComponent<PlayerPathHomeMonitor>();
        }

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        static void PatchUpdate(ref float ___sprintMeter)
        {
            if( DarkMistBase.IsDebugMode() )
            {
                // If in debug mode, we always have full stamina
                ___sprintMeter = 1f;
            }
        }
    }
}
