/*
 * Tracks one player's navmesh route back to the main entrance and closes an open door on that
 * route once the player has been isolated long enough. Every half second, SlowUpdatePath
 * recomputes the route, raycasts along its segments to find door frame triggers, and stores the
 * doors among them that are open. Each frame, Update adds time only while the player is far from
 * the entrance, has enough open doors on the route and has no living indoor player nearby. When
 * that time passes the configured minimum, SelectDoorToClose picks a random door from the stored
 * ones and it is toggled, while a static counter shared by all monitors caps the total.
 */
using GameNetcodeStuff;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace DarkMist.MonoBehaviors
{
    public class PlayerPathHomeMonitor : MonoBehaviour
    {
        private NavMeshPath PathToEntrance = new NavMeshPath();
        private const float SlowUpdatePathInterval = 0.5f;

        private PlayerControllerB MyPlayerControllerB;
        private Transform MyTransform;

        /// <summary>
        /// Shared by every monitor and compared with the MaxDoorsClosed setting; each monitor's
        /// Awake sets it back to zero.
        /// </summary>
        private static int NumDoorsClosed;

        private Vector3 MainEnteranceNavMeshPos;

        /// <summary>
        /// Rebuilt by SlowUpdatePath every half second and read each frame, so the door list can
        /// lag the player's movement by up to one interval.
        /// </summary>
        private List<DoorLock> OpenDoorsInPath = new List<DoorLock>();

        private LineRenderer PathRenderer;

        /// <summary>
        /// The last whole second of TimeWithConditionsMet that was logged, which keeps the log to
        /// one line per second instead of one per frame.
        /// </summary>
        private int lastLogTimeWithConditionsMet = 0;
        private float TimeWithConditionsMet = 0.0f;

        /// <summary>
        /// The door frame count from the previous path update, used only to log when the count
        /// changes.
        /// </summary>
        private int LastTickDoorCount = 0;

        void Awake()
        {
            NumDoorsClosed = 0;
            DarkMistBase.LogInfo("PlayerPathHomeMonitor Awake");
            MyTransform = GetComponent<Transform>();
            MyPlayerControllerB = GetComponent<PlayerControllerB>();

            // The path line exists only in debug mode, and every later use checks PathRenderer
            // before drawing.
            if( DarkMistBase.IsDebugMode() )
            {
                PathRenderer = GetComponent<LineRenderer>();

                if (!PathRenderer)
                {
                    PathRenderer = gameObject.AddComponent<LineRenderer>();

                    // Narrows the line to a fifth of its default width.
                    PathRenderer.startWidth *= .2f;
                    PathRenderer.endWidth *= .2f;
                }
            }
        }

        void Start()
        {
            DarkMistBase.LogInfo("IsLocal: " + (GameNetworkManager.Instance.localPlayerController == MyPlayerControllerB).ToString());
            // Starts the path loop; SlowUpdatePath schedules itself again at the end of each call.
            Invoke(nameof(SlowUpdatePath), SlowUpdatePathInterval);
        }

        void Update()
        {
            UpdateTimeWithConditionsMet();
        }

        private void UpdateTimeWithConditionsMet()
        {
            // A dead or outdoor player loses the path and the timer, so the wait starts again from
            // zero on re-entry.
            if (MyPlayerControllerB.isPlayerDead || !MyPlayerControllerB.isInsideFactory)
            {
                PathToEntrance.ClearCorners();

                if( PathRenderer )
                {
                    PathRenderer.positionCount = 0;
                }

                TimeWithConditionsMet = 0;
                lastLogTimeWithConditionsMet = 0;
            } else if( NumDoorsClosed >= DarkMistBase.ConfigMaxDoorsClosed.Value && DarkMistBase.ConfigMaxDoorsClosed.Value != -1 )
            {
                // Once the cap is reached, the timer is held at zero unless the cap is -1. With
                // the default of 5, no monitor builds up time after five closures across all
                // players.
                TimeWithConditionsMet = 0;
                lastLogTimeWithConditionsMet = 0;
            } else {
                // The early returns below leave the timer as it is rather than resetting it, so
                // time already built up survives a requirement failing briefly.
                if (OpenDoorsInPath.Count < DarkMistBase.ConfigMinOpenDoorCountToEntrance.Value)
                {
                    return;
                }

                // An empty path measures zero and so fails the distance check.
                float dist = PathLength(PathToEntrance);
                if (dist < DarkMistBase.ConfigMinDistanceFromEntrance.Value )
                {
                    return;
                }

                var AllPlayers = GameObject.FindObjectsOfType<PlayerControllerB>();
                foreach (var player in AllPlayers)
                {
                    if (player.isPlayerDead || !player.isInsideFactory)
                    {
                        continue;
                    }

                    // The monitored player is skipped; any other living player indoors within
                    // range blocks the timer for this frame.
                    if (player.gameObject != gameObject)
                    {
                        float OtherDist = (player.transform.position - transform.position).magnitude;
                        if (OtherDist < DarkMistBase.ConfigMinDistanceFromOtherPlayers.Value)
                        {
                            return;
                        }
                    }
                }

                TimeWithConditionsMet += Time.deltaTime;

                // Logs once each time the timer crosses a whole second. For example, going from
                // 2.98 to 3.01 logs and stores 3.
                if ((int)TimeWithConditionsMet >= lastLogTimeWithConditionsMet + 1)
                {
                    DarkMistBase.LogInfo("Conditions have been met for " + TimeWithConditionsMet.ToString() + " Seconds");
                    lastLogTimeWithConditionsMet = (int)TimeWithConditionsMet;
                }

                if (TimeWithConditionsMet > DarkMistBase.ConfigMinTime.Value)
                {
                    // If no door qualifies, the timer keeps its value and selection is tried again
                    // each frame.
                    var Door = SelectDoorToClose();
                    if (Door)
                    {
                        DarkMistBase.LogInfo("Door Closed!");
                        Door.OpenOrCloseDoor(MyPlayerControllerB);
                        // The shared counter and this timer change only when a door was actually
                        // found.
                        NumDoorsClosed++;
                        TimeWithConditionsMet = 0;
                        lastLogTimeWithConditionsMet = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps each stored door that is at least MinDoorDistanceFromPlayers from every other
        /// living indoor player; the monitored player's own distance is ignored. Returns null when
        /// no door qualifies.
        /// </summary>
        private DoorLock SelectDoorToClose()
        {
            var ValidDoors = new List<DoorLock>();
            foreach (var door in OpenDoorsInPath)
            {
                bool bIsDoorValid = true;
                var DoorPos = door.transform.position;

                var AllPlayers = GameObject.FindObjectsOfType<PlayerControllerB>();
                foreach (var player in AllPlayers)
                {
                    if(player.isPlayerDead || !player.isInsideFactory)
                    {
                        continue;
                    }
                    if (player.gameObject != gameObject)
                    {
                        float OtherDist = (player.transform.position - DoorPos).magnitude;

                        if (OtherDist < DarkMistBase.ConfigMinDoorDistanceFromPlayers.Value)
                        {
                            bIsDoorValid = false;
                            break;
                        }
                    }
                }

                if (bIsDoorValid)
                {
                    ValidDoors.Add(door);
                }
            }

            if (ValidDoors.Count > 0)
            {
                // Integer Random.Range excludes its upper bound, so with three valid doors the
                // index is 0, 1 or 2.
                return ValidDoors[UnityEngine.Random.Range(0, ValidDoors.Count)];
            }

            return null;
        }

        /// <summary>
        /// Sums the straight distances between consecutive corners, so a path with zero or one
        /// corner gives 0. For example, corners (0,0,0), (3,0,0) and (3,0,4) give 3 + 4 = 7.
        /// </summary>
        private float PathLength(NavMeshPath Path)
        {
            float Ret = 0;
            for(int i = 0; i < Path.corners.Length - 1; i++)
            {
                Ret += (Path.corners[i] - Path.corners[i + 1]).magnitude;
            }

            return Ret;
        }

        private void SlowUpdatePath()
        {
            // When the player controller is missing the loop ends, since the reschedule at the
            // bottom is skipped.
            if(!MyPlayerControllerB)
            {
                return;
            }

            // For a dead or outdoor player nothing is recomputed, but the loop still schedules its
            // next call.
            if (!MyPlayerControllerB.isPlayerDead && MyPlayerControllerB.isInsideFactory)
            {
                if (OpenDoorsInPath == null)
                {
                    DarkMistBase.LogInfo("OpenDoorsInPath was null unexpectedly... fixing it.");
                    OpenDoorsInPath = new List<DoorLock>();
                }

                if ( PathToEntrance == null )
                {
                    DarkMistBase.LogInfo("PathToEntrance was null unexpectedly... fixing it.");
                    PathToEntrance = new NavMeshPath();
                }

                // Cleared before recomputing, so a failed path leaves no stale doors for Update to
                // use.
                OpenDoorsInPath.Clear();

                if ( GetPathFromEnterance(PathToEntrance) )
                {
                    // Lifts the path by half the player's vertical world scale so the rays pass
                    // through the door trigger cubes above the navmesh corners.
                    var Offset = new Vector3(0, transform.lossyScale.y * .5f, 0);

                    if (PathRenderer)
                    {
                        PathRenderer.enabled = true;
                        PathRenderer.positionCount = PathToEntrance.corners.Length;

                        for (int i = 0; i < PathRenderer.positionCount; i++)
                        {
                            PathRenderer.SetPosition(i, PathToEntrance.corners[i] + Offset);
                        }

                        float PathLengthTotal = PathLength( PathToEntrance );
                        DarkMistBase.LogInfo("The player is " + PathLengthTotal.ToString() + " Units from the entrance");
                    }

                    var DoorFrames = GetDoorFramesInPath(PathToEntrance, Offset);
                    if( DoorFrames.Count != LastTickDoorCount )
                    {
                        DarkMistBase.LogInfo(DoorFrames.Count.ToString() + " Doorframes Found!");
                        LastTickDoorCount = DoorFrames.Count;
                    }
                    foreach (var DF in DoorFrames)
                    {
                        // A door's open state is read from the bool on its AnimatedObjectTrigger,
                        // and only doors that are open at scan time become candidates.
                        var objTrigger = DF.Door.gameObject.GetComponent<AnimatedObjectTrigger>();
                        bool bIsDoorOpen = objTrigger.boolValue;
                        if( bIsDoorOpen )
                        {
                            OpenDoorsInPath.Add( DF.Door );
                        }
                    }
                } else
                {
                    if(PathRenderer)
                    {
                        PathRenderer.enabled = false;
                    }
                }
            }

            Invoke(nameof(SlowUpdatePath), SlowUpdatePathInterval);
        }

        /// <summary>
        /// Casts one ray per segment between consecutive corners and adds each DoorFrameCollider
        /// once, in the order it is hit.
        /// </summary>
        private List<DoorFrameCollider> GetDoorFramesInPath(NavMeshPath Path, Vector3 Offset)
        {
            var Ret = new List<DoorFrameCollider>();

            for (int i = 0; i < Path.corners.Length - 1; i++)
            {
                var Pos = Path.corners[i] + Offset;
                var NextPos = Path.corners[i + 1] + Offset;
                var Delta = NextPos - Pos;
                float TotalLength = Delta.magnitude;
                Delta /= TotalLength;

                Ray ray = new Ray(Pos, Delta);
                // ~0 tests every layer, and QueryTriggerInteraction.Collide is needed because the
                // door frame cubes are triggers.
                RaycastHit[] hits = Physics.RaycastAll(ray, TotalLength, ~0, QueryTriggerInteraction.Collide);

                foreach (var hit in hits) 
                {
                    var DF = hit.collider.GetComponent<DoorFrameCollider>();

                    if(DF && !Ret.Contains(DF))
                    {
                        Ret.Add(DF);
                    }
                }
            }

            return Ret;
        }

        /// <summary>
        /// Builds a path from a navmesh point near the main entrance to the nearest navmesh edge
        /// point to the player. Returns false if the entrance, the edge point or the path cannot be
        /// found.
        /// </summary>
        private bool GetPathFromEnterance(NavMeshPath Path)
        {
            bool bRet = false;

            if(FindMainEntrancePosition(out var MainEntrance))
            {
                // The random point within 6 units of the entrance is chosen only when the entrance
                // position changes, so the start of the path stays fixed between updates.
                if (PrevMainEnterancePos != MainEntrance)
                {
                    MainEnteranceNavMeshPos = RoundManager.Instance.GetRandomNavMeshPositionInRadius(MainEntrance, 6, default);
                    PrevMainEnterancePos = MainEntrance;
                }

                if (NavMesh.FindClosestEdge(MyTransform.position, out var hit, NavMesh.AllAreas))
                {
                    if (NavMesh.CalculatePath(MainEnteranceNavMeshPos, hit.position, NavMesh.AllAreas, Path))
                    {
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        private Vector3 PrevMainEnterancePos;
        /// <summary>
        /// Returns the position of the first active EntranceTeleport whose entranceId is 0 and
        /// whose isEntranceToBuilding is false, or false with a default vector when none exists.
        /// </summary>
        public static bool FindMainEntrancePosition(out Vector3 Result)
        {
            var Entrances = GameObject.FindObjectsOfType<EntranceTeleport>(false);

            for (int i = 0; i < Entrances.Length; i++)
            {
                if (Entrances[i].entranceId == 0)
                {
                    if (!Entrances[i].isEntranceToBuilding)
                    {
                        Result = Entrances[i].transform.position;
                        return true;
                    }
                }
            }

            Result = default;
            return false;
        }
    }
}
