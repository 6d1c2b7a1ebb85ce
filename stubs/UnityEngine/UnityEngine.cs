// Stand-in for the Unity engine (UnityEngine): only the members TIM's code calls, no rendering.
// The host (start/Program.cs or a test) sets persistentDataPath and creates the components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        /// <summary>
        /// Runs the routine on a thread-pool task, stepping about every 16 ms and ignoring the
        /// yielded values, whereas Unity steps coroutines on the main thread each frame and honours
        /// yield instructions.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Task.Run(async () =>
            {
                while (routine.MoveNext())
                    await Task.Delay(16);
            });
        }
    }

    public class GameObject
    {
        public bool activeSelf;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Calls only a non-public Awake and never attaches the component to this object, unlike
        /// Unity, which attaches it and calls Awake whatever its access.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            if (awake != null)
                awake.Invoke(component, null);
            return component;
        }
    }

    public static class Application
    {
        public static string persistentDataPath;
        public static string version = "1.0";

        public static void Quit()
        {
            Debug.Log("Application.Quit");
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> Read()
        {
            string text = PELVIREX.IO.ReadFromFile(FilePath());
            return string.IsNullOrEmpty(text) ? new Dictionary<string, string>() : JsonSerializer.Deserialize<Dictionary<string, string>>(text);
        }

        private static string FilePath()
        {
            return Path.Combine(Application.persistentDataPath, "PlayerPrefs");
        }

        private static void Write(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            if (value == null)
                prefs.Remove(key);
            else
                prefs[key] = value;
            PELVIREX.IO.SaveToFile(FilePath(), JsonSerializer.Serialize(prefs));
        }

        public static bool HasKey(string key)
        {
            return Read().ContainsKey(key);
        }

        public static string GetString(string key)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Write(key, value);
        }

        public static void SetInt(string key, int value)
        {
            Write(key, value.ToString());
        }

        public static void DeleteKey(string key)
        {
            Write(key, null);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = Environment.MachineName;
        public static string operatingSystem = RuntimeInformation.OSDescription;
    }

    public class WWWForm
    {
        public Dictionary<string, string> fields = new Dictionary<string, string>();

        public void AddField(string fieldName, string value)
        {
            fields[fieldName] = value;
        }

        public void AddField(string fieldName, int value)
        {
            fields[fieldName] = value.ToString();
        }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public class Texture2D
    {
        private byte[] data;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
        }

        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            return bytes != null;
        }

        /// <summary>
        /// Returns the bytes given to LoadImage unchanged, whereas Unity decodes them in LoadImage
        /// and re-encodes them here.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            return data;
        }
    }

    public struct Color
    {
        public static Color white = new Color();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction action)
        {
            listeners += action;
        }

        public void Invoke()
        {
            if (listeners != null)
                listeners();
        }
    }
}
