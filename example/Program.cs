// The host's part, which the loader and the game do in play: loads the plugin, builds a level with a
// corridor of doors behind the main entrance, connects two players and runs two minutes of game time.
using System;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;

namespace DarkMist.Example
{
    public static class Level
    {
        // As the loader does: settings come from BepInEx/config/Melbetor.DarkMist.cfg in the working directory.
        public static DarkMistBase LoadPlugin() => new GameObject().AddComponent<DarkMistBase>();

        // The managers and the main entrance at the origin, with its twin outside; the corridor runs along x.
        public static void Build()
        {
            new GameObject().AddComponent<GameNetworkManager>();
            new GameObject().AddComponent<RoundManager>();
            Spawn<EntranceTeleport>(new Vector3(0, 0, -100)).isEntranceToBuilding = true;
            Spawn<EntranceTeleport>(new Vector3(0, 0, 0));
        }

        // An open door across the corridor, under a parent and a grandparent as in the game's levels.
        public static DoorLock SpawnDoor(float x)
        {
            var door = new GameObject();
            var parent = new GameObject();
            parent.transform.SetParent(new GameObject().transform);
            door.transform.SetParent(parent.transform);
            door.transform.position = new Vector3(x, 1.5f, 0);
            door.transform.localScale = new Vector3(0.2f, 3, 2);
            door.AddComponent<AnimatedObjectTrigger>().boolValue = true;
            return door.AddComponent<DoorLock>();
        }

        public static PlayerControllerB SpawnPlayer(float x)
        {
            var player = Spawn<PlayerControllerB>(new Vector3(x, 0, 0));
            player.isInsideFactory = true;
            player.ConnectClientToPlayerObject();
            return player;
        }

        public static bool IsOpen(DoorLock door) => door.GetComponent<AnimatedObjectTrigger>().boolValue;

        private static T Spawn<T>(Vector3 position) where T : MonoBehaviour, new()
        {
            var go = new GameObject();
            go.transform.position = position;
            return go.AddComponent<T>();
        }
    }

    public static class Program
    {
        public static void Main()
        {
            Level.LoadPlugin();
            Level.Build();
            var doors = Enumerable.Range(1, 5).Select(i => Level.SpawnDoor(10 * i)).ToArray();
            var one = Level.SpawnPlayer(0);
            var two = Level.SpawnPlayer(2);
            GameNetworkManager.Instance.localPlayerController = one;
            var open = doors.Select(Level.IsOpen).ToArray();
            while (Time.time < 120)
            {
                // Player one sprints down the corridor past the last door and stays; player two stays by the entrance.
                one.isSprinting = one.transform.position.x < 60;
                one.transform.position = new Vector3(Math.Min(60, one.transform.position.x + 0.3f), 0, 0);
                Time.Step(0.05f);
                for (int i = 0; i < doors.Length; i++)
                {
                    if (Level.IsOpen(doors[i]) != open[i])
                    {
                        open[i] = !open[i];
                        Console.WriteLine($"{Time.time:F2} s: door {i + 1} {(open[i] ? "opened" : "closed")}");
                    }
                }
            }
            for (int i = 0; i < doors.Length; i++)
            {
                Console.WriteLine($"Door {i + 1} (x = {10 * (i + 1)}): {(open[i] ? "open" : "closed")}");
            }
            Console.WriteLine($"Sprint meter: player one {one.sprintMeter:F2}, player two {two.sprintMeter:F2}");
        }
    }
}
