/*
 * Gives each door a DoorFrameCollider trigger by spawning one right after that DoorLock's Awake.
 */
using HarmonyLib;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;
using DarkMist.MonoBehaviors;

namespace DarkMist.Patches
{
    [HarmonyPatch(typeof(DoorLock))]
    internal class DoorLockPatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        static void PatchAwake(DoorLock __instance)
        {
            DoorFrameCollider.Spawn(__instance);
        }
    }
}
