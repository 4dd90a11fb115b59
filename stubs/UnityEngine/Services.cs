// Stand-in for Unity's services and assets (UnityEngine): PlayerPrefs kept in a JSON file (the
// PLAYERPREFS_FILE setting names it), Resources.Load from the Resources folder beside the
// program, JsonUtility over System.Text.Json, Application, Screen, Input, Debug, GUI/GUILayout,
// and plain renderer, audio, light, camera and animator components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private class Store
        {
            /// <summary>
            /// Ints and strings live in separate maps, so one key can hold both at once. Unity
            /// keeps one value per key.
            /// </summary>
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json";
        private static Store store;

        /// <summary>The stand-in's own call: points PlayerPrefs at another file and reads it.</summary>
        public static void UseFile(string file)
        {
            path = file;
            store = null;
        }

        private static Store Data
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Data.ints[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Data.strings[key] = value;
        }

        public static void DeleteAll()
        {
            store = new Store();
        }

        public static void Save()
        {
            // Only this call writes the file here, whereas Unity also writes PlayerPrefs when the
            // application quits.
            File.WriteAllText(path, JsonSerializer.Serialize(Data));
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public class Material : Object
    {
    }

    public class GUISkin : Object
    {
    }

    public static class Resources
    {
        /// <summary>Reads Resources/PATH.xml, .txt or .json as a TextAsset and PATH.png as a Sprite.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) == typeof(Sprite))
            {
                if (!File.Exists(file + ".png"))
                {
                    return null;
                }
                // The sprite's texture is 1 by 1 and takes nothing from the PNG, unlike Unity,
                // which imports the image at its own size.
                var tex = new Texture2D(1, 1) { name = path };
                return (T)(Object)Sprite.Create(tex, new Rect(0, 0, 1, 1), Vector2.zero);
            }
            // Only these three extensions load as text here. Unity also makes a TextAsset from
            // others, such as .bytes or .csv.
            foreach (var ext in new[] { ".xml", ".txt", ".json" })
            {
                if (File.Exists(file + ext))
                {
                    return (T)(Object)new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ext) };
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing here, while Unity frees the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object asset)
        {
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also writes public properties, whereas Unity's JsonUtility writes only
        /// serializable fields and skips properties.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer,
        LinuxEditor,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public enum SystemLanguage
    {
        Arabic,
        Chinese,
        English,
        French,
        German,
        Spanish,
        Unknown,
    }

    /// <summary>A player build on a phone; the host may switch the network and the language.</summary>
    public static class Application
    {
        public static RuntimePlatform platform
        {
            // Always Android, whatever the host runs on, unlike Unity, which reports the real
            // platform.
            get { return RuntimePlatform.Android; }
        }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogException(Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; }
    }

    /// <summary>Lays nothing out on a screen: it keeps the last area and label for a reader.</summary>
    public static class GUILayout
    {
        public static Rect area { get; private set; }
        public static string lastLabel { get; private set; }

        public static void BeginArea(Rect screenRect)
        {
            area = screenRect;
        }

        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition)
        {
            // Returns the position unchanged because nothing scrolls here. Unity's version returns
            // the position after the user's scrolling.
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void Label(string text)
        {
            lastLabel = text;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class TrailRenderer : Renderer
    {
        public void Clear()
        {
        }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Light : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        /// <summary>A plain projection: one world unit per 100 screen pixels.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return new Vector3(position.x / 100f, position.y / 100f, position.z);
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Does nothing here, while Unity's Animator switches to the named state.
        /// </summary>
        public void Play(int stateNameHash)
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop, whereas Unity clears it when a non-looping clip
            // ends.
            isPlaying = true;
        }

        public void PlayDelayed(float delay)
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The scripts only name this namespace.</summary>
    public static class SceneManager
    {
    }
}
