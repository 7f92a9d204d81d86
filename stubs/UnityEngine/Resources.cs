// Stand-in for UnityEngine.Resources (Unity is not rebuilt here): loads what Unity keeps under
// Assets/Resources from the Resources folder beside the program. Text files (.txt, .json) load as
// TextAssets, .wav files as AudioClips (their length read from the header; the sound is not
// kept), and a prefab is a .prefab file holding a JSON description of its object tree:
//   { "name", "layer", "tag", "active", "position", "scale", "euler",
//     "components": [ { "type": "SpriteRenderer", "<field>": value, ... } ], "children": [ ... ] }
// A component's field takes a number, string, bool or array as JSON gives it; a Sprite, an
// AudioClip or an animator controller by name (sprites are blank placeholders); a GameObject or
// component of the prefab by a path from its root, "child/grandchild#Type" ("#Type" alone for
// the root's own component).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        /// <summary>The folder that stands for Assets/Resources.</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void ClearCache() { cache.Clear(); }

        /// <summary>
        /// T does not pick the file in this stub: the first matching file that loads is used, and
        /// the cast gives null if it has another type. Unity's Load&lt;T&gt; looks for an asset of
        /// type T at that path. The cache is also keyed by path alone, so a later Load of the same
        /// path with a different T returns the object cached first.
        /// </summary>
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object cached)) return cached;
            Object asset = null;
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? string.Empty);
            string file = Path.GetFileName(path);
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.GetFiles(dir, file + ".*"))
                {
                    if (Path.GetFileNameWithoutExtension(f) != file) continue;
                    asset = LoadFile(f, file);
                    if (asset != null) break;
                }
            }
            if (asset != null)
            {
                asset.name = file;
                asset.isAsset = true;
                cache[path] = asset;
            }
            return asset;
        }

        static Object LoadFile(string file, string name)
        {
            switch (Path.GetExtension(file))
            {
                case ".txt":
                case ".json":
                    return new TextAsset(File.ReadAllText(file));
                case ".wav":
                    return new AudioClip { length = WavLength(File.ReadAllBytes(file)) };
                case ".prefab":
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                        return BuildPrefab(doc.RootElement, name);
                default:
                    return null;
            }
        }

        static float WavLength(byte[] b)
        {
            int byteRate = 0;
            for (int i = 12; i + 8 <= b.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
                int size = BitConverter.ToInt32(b, i + 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(b, i + 16);
                if (id == "data") return byteRate == 0 ? 0f : (float)size / byteRate;
                i += 8 + size;
            }
            return 0f;
        }

        /// <summary>A blank placeholder sprite; one object per name.</summary>
        public static Sprite PlaceholderSprite(string name)
        {
            if (!sprites.TryGetValue(name, out Sprite s)) sprites[name] = s = new Sprite { name = name };
            return s;
        }

        static GameObject BuildPrefab(JsonElement json, string name)
        {
            var fields = new List<KeyValuePair<Component, JsonElement>>();
            GameObject root = BuildObject(json, name, fields);
            foreach (KeyValuePair<Component, JsonElement> pair in fields)
            {
                foreach (JsonProperty p in pair.Value.EnumerateObject())
                    if (p.Name != "type") SetMember(pair.Key, p.Name, p.Value, root);
            }
            return root;
        }

        static GameObject BuildObject(JsonElement json, string name, List<KeyValuePair<Component, JsonElement>> fields)
        {
            var go = new GameObject(Str(json, "name") ?? name, false);
            go.isAsset = true;
            if (json.TryGetProperty("layer", out JsonElement layer)) go.layer = LayerMask.NameToLayer(layer.GetString());
            if (json.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
            if (json.TryGetProperty("active", out JsonElement active)) go.SetActiveSilently(active.GetBoolean());
            if (json.TryGetProperty("position", out JsonElement pos)) go.transform.localPosition = (Vector3)Convert(pos, typeof(Vector3), go);
            if (json.TryGetProperty("euler", out JsonElement euler)) go.transform.localEulerAngles = (Vector3)Convert(euler, typeof(Vector3), go);
            if (json.TryGetProperty("scale", out JsonElement scale))
                go.transform.localScale = scale.ValueKind == JsonValueKind.Number ? Vector3.one * scale.GetSingle() : (Vector3)Convert(scale, typeof(Vector3), go);
            if (json.TryGetProperty("components", out JsonElement comps))
            {
                foreach (JsonElement c in comps.EnumerateArray())
                {
                    Component component = go.AddComponentSilently(ComponentType(c.GetProperty("type").GetString()));
                    fields.Add(new KeyValuePair<Component, JsonElement>(component, c));
                }
            }
            if (json.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement c in children.EnumerateArray())
                    BuildObject(c, "GameObject", fields).transform.SetParentRaw(go.transform);
            }
            return go;
        }

        static string Str(JsonElement json, string key)
        {
            return json.TryGetProperty(key, out JsonElement v) ? v.GetString() : null;
        }

        static Type ComponentType(string typeName)
        {
            lock (componentTypes)
            {
                if (componentTypes.TryGetValue(typeName, out Type cached)) return cached;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (Type t in types)
                    {
                        if (t == null || t.Name != typeName && t.FullName != typeName || !typeof(Component).IsAssignableFrom(t)) continue;
                        componentTypes[typeName] = t;
                        return t;
                    }
                }
            }
            throw new ArgumentException("No component type " + typeName);
        }

        static void SetMember(object target, string member, JsonElement value, GameObject root)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(member, flags);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
                PropertyInfo p = t.GetProperty(member, flags);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
            }
            throw new ArgumentException(target.GetType().Name + " has no member " + member);
        }

        static object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(Sprite)) return PlaceholderSprite(v.GetString());
            if (t == typeof(RuntimeAnimatorController)) return new RuntimeAnimatorController { name = v.GetString() };
            if (t == typeof(AudioClip)) return Load<AudioClip>(v.GetString());
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) return Reference(root, v.GetString(), t);
            if (t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color))
            {
                var n = new List<float>();
                foreach (JsonElement e in v.EnumerateArray()) n.Add(e.GetSingle());
                while (n.Count < 4) n.Add(t == typeof(Color) ? 1f : 0f);
                if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
                return new Color(n[0], n[1], n[2], n[3]);
            }
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, e, root));
                if (!t.IsArray) return list;
                Array arr = Array.CreateInstance(e, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (t.IsEnum && v.ValueKind == JsonValueKind.String) return Enum.Parse(t, v.GetString());
            return JsonSerializer.Deserialize(v.GetRawText(), t);
        }

        static object Reference(GameObject root, string path, Type type)
        {
            string typeName = null;
            int hash = path.IndexOf('#');
            if (hash >= 0)
            {
                typeName = path.Substring(hash + 1);
                path = path.Substring(0, hash);
            }
            Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
            if (t == null) throw new ArgumentException("No child " + path + " in prefab " + root.name);
            if (type == typeof(GameObject)) return t.gameObject;
            return t.gameObject.GetComponent(typeName == null ? type : ComponentType(typeName));
        }
    }
}
