/*
 * Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): only the members that the
 * plug-in and the stand-in game call, kept plain. AddComponent sends Awake, Object.Destroy sends
 * OnDestroy, a destroyed object compares equal to null, coroutines advance on Engine.Step, and
 * renderers hold their own material instances and property-block values. Nothing is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        private bool destroyed;

        public string name { get; set; } = "";

        /// <summary>
        /// Here the object is destroyed at once and OnDestroy is sent during the call. Unity's
        /// Destroy waits until the end of the current frame, so only in this stub does == null hold
        /// straight after the call.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }

            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }

                foreach (Component component in gameObject.components.ToArray())
                {
                    Destroy(component);
                }
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                Message(component, "OnDestroy");
            }
        }

        internal static void Message(Component component, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            component.GetType().GetMethod(message, flags, null, Type.EmptyTypes, null)?.Invoke(component, null);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;
    }
#pragma warning restore CS0660, CS0661

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public bool activeSelf => active;

        /// <summary>
        /// Only the flag changes in this stub. Unity's SetActive also sends OnEnable or OnDisable,
        /// and deactivating stops the object's coroutines.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Message(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            if (includeInactive || active)
            {
                found.AddRange(components.OfType<T>());
                foreach (Transform child in transform.children)
                {
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
                }
            }

            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            Engine.Start(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => Engine.Stop(coroutine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// The host's frame loop: each Step advances the clock and resumes the coroutines that are due.
    /// </summary>
    public static class Engine
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (running.Contains(coroutine) && Time.time >= coroutine.resumeAt)
                {
                    Advance(coroutine);
                }
            }
        }

        internal static void Start(Coroutine coroutine)
        {
            running.Add(coroutine);
            Advance(coroutine);
        }

        internal static void Stop(Coroutine coroutine) => running.Remove(coroutine);

        private static void Advance(Coroutine coroutine)
        {
            // A coroutine here ends only when its owner is destroyed or it finishes. Unity also
            // halts it when the owner's GameObject is deactivated.
            if (coroutine.owner == null || !coroutine.routine.MoveNext())
            {
                running.Remove(coroutine);
                return;
            }

            coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to the console, with warnings and errors prefixed "Warning: " and "Error: ",
        /// rather than to Unity's log. Host.Capture reads the plug-in's warnings this way.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum MeshTopology { Triangles, Lines }

    public class Shader : Object
    {
        /// <summary>
        /// The property list is public and filled by whoever builds the scene. Unity reads shader
        /// properties from the compiled shader instead.
        /// </summary>
        public readonly List<(string name, Rendering.ShaderPropertyType type)> properties =
            new List<(string name, Rendering.ShaderPropertyType type)>();

        public int GetPropertyCount() => properties.Count;

        public string GetPropertyName(int index) => properties[index].name;

        public Rendering.ShaderPropertyType GetPropertyType(int index) => properties[index].type;
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal Renderer owner;

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            shader = source.shader;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }

        public void SetFloat(string property, float value) => values[property] = value;
        public float GetFloat(string property) => values.TryGetValue(property, out object v) ? (float)v : 0f;
        public void SetColor(string property, Color value) => values[property] = value;
        public Color GetColor(string property) => values.TryGetValue(property, out object v) ? (Color)v : default;
        public void SetTexture(string property, Texture value) => values[property] = value;
        public Texture GetTexture(string property) => values.TryGetValue(property, out object v) ? (Texture)v : null;
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string property, Color value) => values[property] = value;
        public Color GetColor(string property) => values.TryGetValue(property, out object v) ? (Color)v : default;
    }

    public class Renderer : Component
    {
        private Material[] slots = new Material[0];
        private Dictionary<string, object> blockValues = new Dictionary<string, object>();

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])slots.Clone();
            set => slots = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => slots.Length > 0 ? slots[0] : null;
            set => SetFirst(value);
        }

        /// <summary>
        /// The first read replaces each shared material with an instance of this renderer's own.
        /// </summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    if (slots[i] != null && slots[i].owner != this)
                    {
                        slots[i] = new Material(slots[i]) { owner = this };
                    }
                }

                return (Material[])slots.Clone();
            }
        }

        public Material material
        {
            get => materials.FirstOrDefault();
            set => SetFirst(value);
        }

        public void SetSharedMaterials(List<Material> list) => slots = list.ToArray();

        public void SetMaterials(List<Material> list) => slots = list.ToArray();

        public void GetPropertyBlock(MaterialPropertyBlock block) => block.values = new Dictionary<string, object>(blockValues);

        public void SetPropertyBlock(MaterialPropertyBlock block) => blockValues = new Dictionary<string, object>(block.values);

        private void SetFirst(Material value)
        {
            if (slots.Length == 0)
            {
                slots = new Material[1];
            }

            slots[0] = value;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Apply does nothing here, since nothing is drawn. Unity's Apply uploads the pixels to the
        /// GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Mesh : Object
    {
        public int vertexCount { get; set; }
        public Rendering.IndexFormat indexFormat { get; set; }
        public Rendering.SubMeshDescriptor[] subMeshes { get; set; } = new Rendering.SubMeshDescriptor[0];
        public Array indices { get; set; } = new ushort[0];

        public int subMeshCount => subMeshes.Length;

        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) => new MeshDataArray(mesh);

        public struct MeshDataArray : IDisposable
        {
            private readonly Mesh mesh;

            public MeshDataArray(Mesh mesh) => this.mesh = mesh;

            /// <summary>
            /// Any index gives the one mesh's data, and Dispose does nothing. Unity's array holds
            /// one entry per acquired mesh and must be disposed to free native memory.
            /// </summary>
            public MeshData this[int index] => new MeshData(mesh);

            public void Dispose() { }
        }

        public struct MeshData
        {
            private readonly Mesh mesh;

            public MeshData(Mesh mesh) => this.mesh = mesh;

            public Rendering.SubMeshDescriptor GetSubMesh(int index) => mesh.subMeshes[index];

            /// <summary>
            /// Returns the stored managed array cast to T[]. Unity returns a NativeArray&lt;T&gt;
            /// over the mesh's index buffer.
            /// </summary>
            public T[] GetIndexData<T>() => (T[])mesh.indices;
        }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Component
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }

    public class Collider : Component { }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShaderPropertyType { Color, Float, Texture }

    public struct SubMeshDescriptor
    {
        public MeshTopology topology;
        public int indexStart;
        public int indexCount;
        public int baseVertex;
    }
}
