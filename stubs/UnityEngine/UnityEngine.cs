// Stand-in for the Unity engine (UnityEngine.dll), written for this mod: a plain scene of objects and
// components, a frame loop of its own (Time.Step) that sends Awake, Start, Update, Invoke and OnDestroy as
// the engine does, box raycasts and an open-floor NavMesh. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        private bool Destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.Destroyed;

        /// <summary>
        /// Destruction takes effect at once here, while Unity delays it until after the current
        /// Update loop; child GameObjects are not destroyed here, unlike in Unity.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go)
            {
                go.Components.ToList().ForEach(Destroy);
                Scene.Remove(go);
            }
            else if (o is Component c && o)
            {
                c.gameObject.Components.Remove(c);
                SendMessage(c, "OnDestroy");
            }
            o.Destroyed = true;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            return Scene.SelectMany(go => go.Components).OfType<T>().ToArray();
        }

        // Messages are found by name, whatever their access, as the engine finds them.
        internal static void SendMessage(Component target, string methodName)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            target.GetType().GetMethod(methodName, flags, Type.EmptyTypes)?.Invoke(target, null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject()
        {
            transform = AddComponent<Transform>();
            Scene.Add(this);
        }

        public Transform transform { get; }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            SendMessage(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;

        public void Invoke(string methodName, float time) => Time.Invokes.Add((Time.time + time, this, methodName));
    }

    public static class Time
    {
        internal static readonly List<(float Due, MonoBehaviour Target, string MethodName)> Invokes = new();

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        // The stand-in's frame loop: advances game time by delta, then Start (once), Update, and the Invokes due.
        public static void Step(float delta)
        {
            time += delta;
            deltaTime = delta;
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (behaviour && !behaviour.Started)
                {
                    behaviour.Started = true;
                    Object.SendMessage(behaviour, "Start");
                }
                if (behaviour)
                {
                    Object.SendMessage(behaviour, "Update");
                }
            }
            foreach (var call in Invokes.Where(call => call.Due <= time).ToList())
            {
                Invokes.Remove(call);
                if (call.Target)
                {
                    Object.SendMessage(call.Target, call.MethodName);
                }
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>
        /// Parents are ignored here: position is a plain field that does not follow a parent, and
        /// lossyScale is just localScale, while Unity multiplies in every parent's scale.
        /// </summary>
        public Vector3 lossyScale => localScale;

        public Transform parent { get; private set; }

        public void SetParent(Transform p) => parent = p;
    }

    public record struct Vector3(float x, float y, float z)
    {
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    public record struct Quaternion(float x, float y, float z, float w);

    public record struct Color(float r, float g, float b);

    public record struct Ray(Vector3 origin, Vector3 direction);

    public record struct RaycastHit(Collider collider);

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum PrimitiveType
    {
        Cube
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => Source.Next(minInclusive, maxExclusive);
    }

    public static class Physics
    {
        // Every live collider whose box (position plus or minus half its scale, rotation ignored) the ray
        // enters within maxDistance; triggers only with QueryTriggerInteraction.Collide.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // layerMask is ignored here, unlike in Unity; UseGlobal skips triggers here, while
            // Unity then follows Physics.queriesHitTriggers, which is on by default.
            return Object.FindObjectsOfType<Collider>()
                .Where(c => !c.isTrigger || queryTriggerInteraction == QueryTriggerInteraction.Collide)
                .Where(c => Enters(ray, c.transform, maxDistance))
                .Select(c => new RaycastHit(c))
                .ToArray();
        }

        private static bool Enters(Ray ray, Transform box, float maxDistance)
        {
            float[] Axes(Vector3 v) => new[] { v.x, v.y, v.z };
            var origin = Axes(ray.origin);
            var direction = Axes(ray.direction);
            var min = Axes(box.position - box.lossyScale / 2);
            var max = Axes(box.position + box.lossyScale / 2);
            float near = 0, far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float t1 = (min[i] - origin[i]) / direction[i];
                float t2 = (max[i] - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] Positions = Array.Empty<Vector3>();
        public float startWidth = 1;
        public float endWidth = 1;

        public int positionCount
        {
            get => Positions.Length;
            set => Array.Resize(ref Positions, value);
        }

        public void SetPosition(int index, Vector3 position) => Positions[index] = position;

        public Vector3 GetPosition(int index) => Positions[index];
    }

    public class Shader
    {
        public string name;

        /// <summary>
        /// Any name gives a new shader here, where Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    // Nothing is drawn, so SetFloat has nothing to set.
    public class Material
    {
        public Shader shader;
        public Color color;

        public Material(Shader shader) => this.shader = shader;

        public void SetFloat(string name, float value)
        {
        }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = Array.Empty<Vector3>();

        public void ClearCorners() => corners = Array.Empty<Vector3>();
    }

    // Plain: the whole floor is open, so every position is on the mesh and every path is a straight line.
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            // This gives back the source position itself, while Unity gives the nearest point on a
            // NavMesh edge.
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }
}
