// Stand-in for the game's own classes (Assembly-CSharp.dll), written for this mod: only what the mod and
// the host's part use. The engine stand-in calls Awake and Update by name, so Harmony's patches run.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public bool isPlayerDead;
        public bool isInsideFactory;
        public bool isSprinting;
        public float sprintMeter = 1f;

        // The game calls this when a client takes its player object.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConnectClientToPlayerObject()
        {
        }

        private void Update()
        {
            if (isSprinting)
            {
                sprintMeter = Math.Max(0f, sprintMeter - Time.deltaTime / 10f);
            }
        }
    }
}

public class AnimatedObjectTrigger : MonoBehaviour
{
    public bool boolValue;
}

public class DoorLock : MonoBehaviour
{
    private AnimatedObjectTrigger doorTrigger;

    private void Awake()
    {
        doorTrigger = GetComponent<AnimatedObjectTrigger>();
    }

    public void OpenOrCloseDoor(GameNetcodeStuff.PlayerControllerB playerWhoTriggered)
    {
        doorTrigger.boolValue = !doorTrigger.boolValue;
    }
}

public class EntranceTeleport : MonoBehaviour
{
    public int entranceId;
    public bool isEntranceToBuilding;
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    // Plain: the stand-in's floor is open, so the position itself is on the mesh.
    public Vector3 GetRandomNavMeshPositionInRadius(Vector3 pos, float radius = 10f, NavMeshHit navHit = default)
    {
        return pos;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public GameNetcodeStuff.PlayerControllerB localPlayerController;

    private void Awake()
    {
        Instance = this;
    }
}
