// Stand-in for the Unity engine: PlayerPrefs (a JSON file under persistentDataPath), Resources
// (files in the Resources folder beside the program) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Small saved settings. Kept in memory; <see cref="Save"/> writes them to
    /// <c>playerprefs.json</c> in <see cref="Application.persistentDataPath"/>, from where they are
    /// read on first use (and again whenever persistentDataPath changes).
    /// </summary>
    public static class PlayerPrefs
    {
        internal const string FileName = "playerprefs.json";

        static readonly Dictionary<string, int> s_Ints = new Dictionary<string, int>();
        static readonly Dictionary<string, string> s_Strings = new Dictionary<string, string>();
        static string s_LoadedFrom;

        public static int GetInt(string key, int defaultValue)
        {
            Ensure();
            return key != null && s_Ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Ensure();
            if (key == null) throw new ArgumentNullException(nameof(key));
            s_Strings.Remove(key);
            s_Ints[key] = value;
        }

        public static string GetString(string key, string defaultValue)
        {
            Ensure();
            return key != null && s_Strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Ensure();
            if (key == null) throw new ArgumentNullException(nameof(key));
            s_Ints.Remove(key);
            s_Strings[key] = value ?? "";
        }

        /// <summary>Writes all keys to <c>playerprefs.json</c> under persistentDataPath.</summary>
        public static void Save()
        {
            Ensure();
            var root = new JsonObject();
            var ints = new JsonObject();
            foreach (var kv in s_Ints) ints[kv.Key] = kv.Value;
            var strings = new JsonObject();
            foreach (var kv in s_Strings) strings[kv.Key] = kv.Value;
            root["ints"] = ints;
            root["strings"] = strings;
            File.WriteAllText(FilePath(), root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }), new UTF8Encoding(false));
        }

        static string FilePath() => Path.Combine(Application.persistentDataPath, FileName);

        static void Ensure()
        {
            string path = FilePath();
            if (s_LoadedFrom != path) Load(path);
        }

        /// <summary>Forgets what is in memory and reads the file again (as a restarted program would).</summary>
        internal static void Load(string path)
        {
            s_Ints.Clear();
            s_Strings.Clear();
            s_LoadedFrom = path;
            if (!File.Exists(path)) return;
            JsonNode root;
            try { root = JsonNode.Parse(File.ReadAllText(path)); }
            catch (JsonException) { return; }
            if (root is not JsonObject obj) return;
            if (obj["ints"] is JsonObject ints)
                foreach (var kv in ints)
                    if (kv.Value is JsonValue v && v.TryGetValue(out int i)) s_Ints[kv.Key] = i;
            if (obj["strings"] is JsonObject strings)
                foreach (var kv in strings)
                    if (kv.Value is JsonValue v && v.TryGetValue(out string s)) s_Strings[kv.Key] = s;
        }

        internal static void ReloadNow() => Load(FilePath());
    }

    /// <summary>Host side for <see cref="PlayerPrefs"/>.</summary>
    public static class PlayerPrefsHost
    {
        /// <summary>
        /// Host side: drops the keys held in memory and reads them again from
        /// <c>playerprefs.json</c> under persistentDataPath, as after a restart (what was not
        /// saved with <see cref="PlayerPrefs.Save"/> is lost).
        /// </summary>
        public static void Reload() => PlayerPrefs.ReloadNow();
    }

    /// <summary>Text (or bytes) from a file in a Resources folder.</summary>
    public class TextAsset : Object
    {
        string m_Text;

        internal TextAsset() { }

        internal TextAsset(string text) { m_Text = text; }

        /// <summary>The file's contents as text.</summary>
        public string text => m_Text ?? "";
    }

    /// <summary>
    /// Loads what the game keeps in Resources folders, from the folder <c>Resources</c> beside the
    /// program. A <see cref="TextAsset"/> reads its file; any other asset type is a plain object
    /// named after its file, given when a file of that name (any extension) is there.
    /// </summary>
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".yaml", ".html", ".htm", ".fnt" };
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The asset at <paramref name="path"/> (relative to Resources, without extension), or null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = typeof(T).FullName + "|" + path.Replace('\\', '/').ToLowerInvariant();
            if (s_Loaded.TryGetValue(key, out Object cached) && cached != null) return (T)cached;

            T asset = null;
            if (typeof(T) == typeof(TextAsset))
            {
                string file = FindFile(path, s_TextExtensions);
                if (file != null) asset = (T)(Object)new TextAsset(File.ReadAllText(file));
            }
            else
            {
                string file = FindFile(path, null);
                if (file != null) asset = Create<T>();
            }
            if (asset is null) return null;
            asset.name = Path.GetFileName(path);
            s_Loaded[key] = asset;
            return asset;
        }

        /// <summary>An engine built-in asset: a plain object named <paramref name="path"/> (e.g. the Font "LegacyRuntime.ttf").</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = "builtin|" + typeof(T).FullName + "|" + path;
            if (s_Loaded.TryGetValue(key, out Object cached) && cached != null) return (T)cached;
            T asset = Create<T>();
            asset.name = path;
            s_Loaded[key] = asset;
            return asset;
        }

        /// <summary>Does nothing: the stand-in's assets hold no memory worth freeing.</summary>
        public static void UnloadAsset(Object assetToUnload) { }

        static T Create<T>() where T : Object
        {
            if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                // through ScriptableObject.CreateInstance<T>(), so the asset starts as the engine starts one
                foreach (var m in typeof(ScriptableObject).GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.Name == "CreateInstance" && m.IsGenericMethodDefinition && m.GetParameters().Length == 0)
                        return (T)m.MakeGenericMethod(typeof(T)).Invoke(null, null);
            }
            return (T)Activator.CreateInstance(typeof(T), nonPublic: true);
        }

        /// <summary>The file for <paramref name="path"/> under the Resources folder, with one of
        /// <paramref name="extensions"/> (any when null); case of the name ignored; .meta files skipped.</summary>
        static string FindFile(string path, string[] extensions)
        {
            string relative = path.Replace('\\', '/');
            string dir = Path.Combine(Root, Path.GetDirectoryName(relative) ?? "");
            string baseName = Path.GetFileName(relative);
            if (!Directory.Exists(dir)) return null;
            string found = null;
            foreach (string file in Directory.EnumerateFiles(dir))
            {
                string ext = Path.GetExtension(file);
                if (string.Equals(ext, ".meta", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(Path.GetFileNameWithoutExtension(file), baseName, StringComparison.OrdinalIgnoreCase)) continue;
                if (extensions != null && Array.FindIndex(extensions, e => string.Equals(e, ext, StringComparison.OrdinalIgnoreCase)) < 0) continue;
                // an exact match of the name wins over one that differs only in case
                if (Path.GetFileNameWithoutExtension(file) == baseName) return file;
                found ??= file;
            }
            return found;
        }
    }
}
