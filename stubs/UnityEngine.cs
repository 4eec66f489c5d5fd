// Stand-in for the Unity engine, written from the calls of src/ and the few that a host needs
// to build a scene. It is not Unity: the scene is a plain list of GameObjects, with no frame
// loop, rendering or physics.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// The objects in the scene; a GameObject joins it when it is made.
        /// </summary>
        internal static readonly List<GameObject> scene = new List<GameObject>();

        /// <summary>
        /// Makes a clone in the scene with the original's tag, localScale and components.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // Only this object is copied, not its children, and no Awake runs on the copied
            // components; Unity clones the whole hierarchy and wakes its scripts.
            var clone = new GameObject(original.name + "(Clone)");
            clone.tag = original.tag;
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.transform.localScale = original.transform.localScale;
            foreach (var component in original.components)
            {
                clone.components.Add(component.CloneFor(clone));
            }
            return clone;
        }

        /// <summary>
        /// Only a GameObject leaves the scene list here: a component passed in stays, and a
        /// GameObject's children stay in the scene, where Unity destroys the component or the whole
        /// hierarchy.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            scene.Remove(obj as GameObject);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Every component in the list counts, since this stub has no inactive objects, while Unity
        /// skips inactive ones by default.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return scene.SelectMany(gameObject => gameObject.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public string name;
        public string tag = "Untagged";
        public readonly Transform transform = new Transform();

        public GameObject(string name)
        {
            this.name = name;
            // The transform is never put into components, so GetComponent<Transform>() gives null
            // here, while Unity returns the transform.
            transform.gameObject = this;
            scene.Add(this);
        }

        /// <summary>
        /// Starts over with an empty scene.
        /// </summary>
        public static void ClearScene()
        {
            scene.Clear();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return scene.Where(gameObject => gameObject.CompareTag(tag)).ToArray();
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable runs here, unlike Unity's AddComponent.
            var component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// A copy of this component that belongs to clone.
        /// </summary>
        internal virtual Component CloneFor(GameObject clone)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = clone;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// This renderer's own material: a clone gets a copy of the original's.
        /// </summary>
        public Material material;

        internal override Component CloneFor(GameObject clone)
        {
            var copy = (Renderer)base.CloneFor(clone);
            copy.material = new Material { colors = new Dictionary<string, Color>(material.colors) };
            return copy;
        }
    }

    public class Material
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Color color
        {
            get { colors.TryGetValue("_Color", out var value); return value; }
            set { colors["_Color"] = value; }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public class HideInInspector : System.Attribute
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        /// <summary>
        /// parent is only recorded: position does not follow the parent here, unlike Unity, where a
        /// child moves with its parent.
        /// </summary>
        public Transform parent;

        public Vector3 up
        {
            get { return rotation * new Vector3(0, 1, 0); }
        }

        /// <summary>
        /// Turns by angle degrees about axis, taken in local space; a zero axis leaves the
        /// rotation as it was.
        /// </summary>
        public void Rotate(Vector3 axis, float angle)
        {
            if (axis.x != 0 || axis.y != 0 || axis.z != 0)
            {
                rotation = rotation * Quaternion.AngleAxis(angle, axis);
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y) : this(x, y, 0)
        {
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public float this[int index]
        {
            get { return index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new System.IndexOutOfRangeException(); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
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

        public static Quaternion identity
        {
            get { return new Quaternion(0, 0, 0, 1); }
        }

        /// <summary>
        /// Rotation by euler.z degrees about Z, then euler.x about X, then euler.y about Y.
        /// </summary>
        public static Quaternion Euler(Vector3 euler)
        {
            return AngleAxis(euler.y, new Vector3(0, 1, 0)) * AngleAxis(euler.x, new Vector3(1, 0, 0)) * AngleAxis(euler.z, new Vector3(0, 0, 1));
        }

        internal static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            var half = angle * Mathf.PI / 360f;
            var scale = Mathf.Sin(half) / Mathf.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            return new Quaternion(axis.x * scale, axis.y * scale, axis.z * scale, Mathf.Cos(half));
        }

        /// <summary>
        /// The angles that Euler takes back to this rotation, each in [0, 360).
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                // Entries of the rotation matrix: row 1 gives X and Z, column 2 gives Y.
                var m12 = 2 * (y * z - x * w);
                var m10 = 2 * (x * y + z * w);
                var m11 = 1 - 2 * (x * x + z * z);
                var m02 = 2 * (x * z + y * w);
                var m22 = 1 - 2 * (x * x + y * y);
                return new Vector3(Degrees(System.Math.Asin(System.Math.Clamp(-m12, -1, 1))), Degrees(System.Math.Atan2(m02, m22)), Degrees(System.Math.Atan2(m10, m11)));
            }
        }

        static float Degrees(double radians)
        {
            return (float)((radians * 180 / System.Math.PI + 360) % 360);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            var turned = rotation * new Quaternion(point.x, point.y, point.z, 0) * new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
            return new Vector3(turned.x, turned.y, turned.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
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

    public static class Mathf
    {
        public const float PI = (float)System.Math.PI;

        public static float Abs(float f)
        {
            return System.Math.Abs(f);
        }

        public static float Sin(float f)
        {
            return (float)System.Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)System.Math.Cos(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)System.Math.Pow(f, p);
        }

        public static float Sqrt(float f)
        {
            return (float)System.Math.Sqrt(f);
        }

        public static int FloorToInt(float f)
        {
            return (int)System.Math.Floor(f);
        }

        public static float Min(params float[] values)
        {
            // An empty array throws InvalidOperationException here, where Unity's Mathf.Min
            // returns 0.
            return values.Min();
        }
    }

    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();

        /// <summary>
        /// A float from min to max, both ends included.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)(s_Random.Next() / (double)(int.MaxValue - 1));
        }

        /// <summary>
        /// An int from min to max - 1; min when max &lt;= min.
        /// </summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : s_Random.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_HeldKeys = new HashSet<KeyCode>();

        /// <summary>
        /// Holds these keys down, and no others, until the next call.
        /// </summary>
        public static void HoldKeys(params KeyCode[] keys)
        {
            s_HeldKeys.Clear();
            s_HeldKeys.UnionWith(keys);
        }

        public static bool GetKey(KeyCode key)
        {
            return s_HeldKeys.Contains(key);
        }
    }

    public enum KeyCode
    {
        A, D, Q, S, W
    }
}
