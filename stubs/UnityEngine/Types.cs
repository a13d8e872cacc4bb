// Stand-in for Unity's value types, assets and static services (UnityEngine): not Unity, only what the game
// calls. Resources.Load reads the game's Resources folder beside the built assembly; sprites and clips are
// blank placeholders that carry their name.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y) : this(x, y, 0) { }
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>
        /// Compares the components exactly, unlike Unity, whose == also treats vectors within a
        /// tiny distance of each other as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Input
    {
        static bool down, up;
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 is ever reported in this stub, while Unity reports buttons 0 to 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        internal static void Set(bool isDown, Vector3 position) { down = isDown; up = !isDown; mousePosition = position; }
        internal static void Clear() => down = up = false;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public enum SystemLanguage { Chinese, English, Japanese, ChineseSimplified, ChineseTraditional }

    public static class Application
    {
        public static string persistentDataPath { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static event Action quitting;
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit() { Debug.Log("Application.Quit"); quitting?.Invoke(); }
        internal static void Reset() => quitting = null;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(TextAsset))
            {
                // Any type but TextAsset gets a fresh named placeholder even when no asset exists
                // at the path, unlike Unity, which returns null for a missing asset.
                var placeholder = (T)Activator.CreateInstance(typeof(T), true);
                placeholder.name = Path.GetFileName(path);
                return placeholder;
            }
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
        }
    }

    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public void PlayOneShot(AudioClip clip, float volumeScale) => Debug.Log("♪ " + name + " plays " + clip + " at volume " + volume * volumeScale);
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Empty body: the trigger is dropped, where Unity's Animator sets the parameter.
        /// </summary>
        public void SetTrigger(string name) { }
    }

    public class SpriteRenderer : Component
    {
        public bool enabled = true;
    }

    public class RectOffset
    {
        /// <summary>
        /// The offsets are ignored here, where Unity's RectOffset stores them.
        /// </summary>
        public RectOffset(int left, int right, int top, int bottom) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
