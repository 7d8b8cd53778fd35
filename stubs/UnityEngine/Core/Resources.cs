// Stand-in for UnityEngine.Resources (working): loads the data assets that ship in src/Resources, one JSON
// file an asset, copied beside the program. A file is a ScriptableObject ({"$type": "Namespace.Type",
// "field": value, ...}) or a prefab ({"$type": "UnityEngine.GameObject", "name", "active", "layer", "tag",
// "position", "rotation" (Euler angles), "scale" (local, {"x", "y", "z"}), "components": [{"$type": ..., fields}],
// "children": [GameObjects]}). Fields are set as Unity sets them:
// enums by name, lists as arrays, [Serializable] classes as objects ("$type" for [SerializeReference]).
// A field that holds another asset names its file; one that holds an object of the same prefab gives its
// path from the prefab's root ("/" for the root, "/Child/Grandchild"; "/Child#TypeName" picks the component of that
// class where one object has several of the field's type). Art that has no file (sprites,
// materials, sounds) is a blank placeholder of the field's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// When the file's "$type" is not the requested type, the stub returns that other object,
        /// so the cast in Load&lt;T&gt; throws. Unity's Resources.Load returns null for an asset
        /// that is not of the requested type.
        /// </summary>
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            Object asset = LoadAsset(path, type);
            return asset is GameObject gameObject && typeof(Component).IsAssignableFrom(type) ? gameObject.GetComponent(type) : asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder))
            {
                return Array.Empty<T>();
            }

            return Directory.EnumerateFiles(folder, "*.json", SearchOption.AllDirectories)
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => Load(Path.ChangeExtension(Path.GetRelativePath(Root, file), null).Replace('\\', '/'), typeof(T)))
                .OfType<T>()
                .ToArray();
        }

        internal static void UnloadAll() => s_loaded.Clear();

        private static Object LoadAsset(string path, Type expected)
        {
            if (s_loaded.TryGetValue(path, out Object cached))
            {
                return cached;
            }

            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file))
            {
                return null;
            }

            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            JsonElement json = document.RootElement;
            Type type = json.TryGetProperty("$type", out JsonElement typeName) ? FindType(typeName.GetString()) : expected;
            var reader = new AssetReader(path);
            if (type == typeof(GameObject))
            {
                GameObject root = reader.CreateGameObject(json, null);
                root.name = Path.GetFileName(path);
                s_loaded[path] = root;
                reader.FillFields();
                return root;
            }

            var asset = (Object)SerializedFields.CreateInstance(type);
            asset.name = Path.GetFileName(path);
            s_loaded[path] = asset;
            reader.Fill(asset, json);
            reader.FillFields();
            if (asset is ScriptableObject scriptableObject)
            {
                EngineLoop.Created(scriptableObject);
            }

            return asset;
        }

        internal static Type FindType(string fullName)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(fullName, false))
                .FirstOrDefault(found => found != null);
            return type ?? throw new InvalidOperationException($"Asset type '{fullName}' was not found.");
        }

        /// <summary>
        /// A placeholder for art that ships no file: a blank object of the field's type, one per name.
        /// </summary>
        private static Object Placeholder(string name, Type type)
        {
            string key = $"{type.FullName}:{name}";
            if (!s_loaded.TryGetValue(key, out Object placeholder))
            {
                placeholder = (Object)SerializedFields.CreateInstance(type);
                placeholder.name = name;
                s_loaded[key] = placeholder;
            }

            return placeholder;
        }

        /// <summary>
        /// Reads one asset file. Objects are made first and their fields set afterwards, so fields can name
        /// any object of the same prefab.
        /// </summary>
        private sealed class AssetReader
        {
            private readonly string _path;
            private readonly List<(object Target, JsonElement Json)> _pending = new List<(object, JsonElement)>();
            private GameObject _root;

            public AssetReader(string path)
            {
                _path = path;
            }

            public GameObject CreateGameObject(JsonElement json, Transform parent)
            {
                var gameObject = new GameObject(json.TryGetProperty("name", out JsonElement name) ? name.GetString() : "GameObject", true);
                _root ??= gameObject;
                if (parent != null)
                {
                    gameObject.transform.SetParent(parent, false);
                }

                if (json.TryGetProperty("layer", out JsonElement layer))
                {
                    gameObject.layer = layer.GetInt32();
                }

                if (json.TryGetProperty("tag", out JsonElement tag))
                {
                    gameObject.tag = tag.GetString();
                }

                if (json.TryGetProperty("position", out JsonElement position))
                {
                    gameObject.transform.localPosition = (Vector3)Read(position, typeof(Vector3));
                }

                if (json.TryGetProperty("rotation", out JsonElement rotation))
                {
                    gameObject.transform.localEulerAngles = (Vector3)Read(rotation, typeof(Vector3));
                }

                if (json.TryGetProperty("scale", out JsonElement scale))
                {
                    gameObject.transform.localScale = (Vector3)Read(scale, typeof(Vector3));
                }

                if (json.TryGetProperty("active", out JsonElement active))
                {
                    gameObject.SetActive(active.GetBoolean());
                }

                if (json.TryGetProperty("components", out JsonElement components))
                {
                    foreach (JsonElement componentJson in components.EnumerateArray())
                    {
                        Component component = gameObject.AddComponent(FindType(componentJson.GetProperty("$type").GetString()));
                        _pending.Add((component, componentJson));
                    }
                }

                if (json.TryGetProperty("children", out JsonElement children))
                {
                    foreach (JsonElement child in children.EnumerateArray())
                    {
                        CreateGameObject(child, gameObject.transform);
                    }
                }

                return gameObject;
            }

            public void Fill(object target, JsonElement json) => _pending.Add((target, json));

            public void FillFields()
            {
                foreach ((object target, JsonElement json) in _pending)
                {
                    SetFields(target, json);
                }
            }

            private void SetFields(object target, JsonElement json)
            {
                FieldInfo[] fields = SerializedFields.Of(target.GetType());
                foreach (JsonProperty property in json.EnumerateObject())
                {
                    if (property.Name.StartsWith("$", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    FieldInfo field = fields.FirstOrDefault(f => f.Name == property.Name || f.Name == $"<{property.Name}>k__BackingField");
                    // The stub logs an error for a JSON property that matches no serialized field
                    // and then skips it. Unity silently ignores serialized data that no longer
                    // matches a field.
                    if (field == null)
                    {
                        Debug.LogError($"Asset '{_path}': {target.GetType().Name} has no serialized field '{property.Name}'.");
                        continue;
                    }

                    field.SetValue(target, Read(property.Value, field.FieldType));
                }

                (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }

            private object Read(JsonElement json, Type type)
            {
                if (json.ValueKind == JsonValueKind.Null)
                {
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                }

                if (type.IsEnum)
                {
                    return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt64());
                }

                if (type == typeof(string))
                {
                    return json.GetString();
                }

                if (type == typeof(bool))
                {
                    return json.GetBoolean();
                }

                if (type.IsPrimitive)
                {
                    return Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
                }

                if (typeof(Object).IsAssignableFrom(type))
                {
                    return ReadReference(json.GetString(), type);
                }

                Type element = SerializedFields.ElementType(type);
                if (element != null)
                {
                    List<object> items = json.EnumerateArray().Select(item => Read(item, element)).ToList();
                    if (type.IsArray)
                    {
                        Array array = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++)
                        {
                            array.SetValue(items[i], i);
                        }

                        return array;
                    }

                    var list = (IList)Activator.CreateInstance(type);
                    items.ForEach(item => list.Add(item));
                    return list;
                }

                Type concrete = json.TryGetProperty("$type", out JsonElement typeName) ? FindType(typeName.GetString()) : type;
                object instance = SerializedFields.CreateInstance(concrete);
                SetFields(instance, json);
                return instance;
            }

            private Object ReadReference(string name, Type type)
            {
                if (name.StartsWith("/", StringComparison.Ordinal))
                {
                    int hash = name.IndexOf('#');
                    string typeName = hash < 0 ? null : name.Substring(hash + 1);
                    name = hash < 0 ? name : name.Substring(0, hash);
                    Transform found = name == "/" ? _root.transform : _root.transform.FindPath(name.Substring(1), false);
                    if (found == null)
                    {
                        Debug.LogError($"Asset '{_path}': no object at '{name}'.");
                        return null;
                    }

                    return type == typeof(GameObject) ? found.gameObject
                        : typeName == null ? found.GetComponent(type)
                        : found.gameObject.Components.FirstOrDefault(c => type.IsInstanceOfType(c) && c.GetType().Name == typeName);
                }

                Object asset = LoadAsset(name, type);
                if (asset == null)
                {
                    if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
                    {
                        Debug.LogError($"Asset '{_path}': the asset '{name}' was not found.");
                        return null;
                    }

                    return Placeholder(name, type);
                }

                return asset is GameObject gameObject && typeof(Component).IsAssignableFrom(type) ? gameObject.GetComponent(type) : asset;
            }
        }
    }
}
