// Stand-in for Unity's platform services (Application, Debug, Cursor, Screen, PlayerPrefs,
// JsonUtility, Resources): plain code so the game builds and runs without the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using StbImageSharp;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Reads whether the host's engine loop is running, where Unity reports whether the player
        /// is in play mode.
        /// </summary>
        public static bool isPlaying => Engine.IsPlaying;

        // Read on every access, so each run or test can point it elsewhere:
        // UNITY_PERSISTENT_DATA_PATH, else "unity-persistent" in the user's local application data.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    path = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "unity-persistent");
                }
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static int targetFrameRate { get; set; } = -1;
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to the process's standard error only, not to the Unity console or player
        /// log, and carry no stack trace.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + Text(message));
        static string Text(object message) => message?.ToString() ?? "Null";
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        /// <summary>
        /// Both values are only stored here: unlike Unity, setting them neither locks nor hides the
        /// real pointer.
        /// </summary>
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    // The host's screen size in pixels.
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// <summary>
        /// The fullscreen argument is ignored and no window changes: only the reported width and
        /// height are updated.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("The resolution must be positive.");
            Screen.width = width;
            Screen.height = height;
        }
    }

    // Kept as a JSON object of strings in PlayerPrefs.json in persistentDataPath, read when first
    // needed and again whenever that path changes; written by Save and on shutdown.
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, string> values;
        static string loadedFrom;
        static bool dirty;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, FileName);
                if (values != null && loadedFrom == file) return values;
                values = new Dictionary<string, string>();
                loadedFrom = file;
                dirty = false;
                if (File.Exists(file))
                {
                    try
                    {
                        using JsonDocument document = JsonDocument.Parse(File.ReadAllText(file));
                        foreach (JsonProperty property in document.RootElement.EnumerateObject())
                            if (property.Value.ValueKind == JsonValueKind.String) values[property.Name] = property.Value.GetString();
                    }
                    catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is IOException)
                    {
                        Debug.LogWarning("PlayerPrefs could not be read, starting empty: " + e.Message);
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Only string keys exist in this stub, kept in a JSON file in persistentDataPath rather
        /// than the platform's own store that Unity uses.
        /// </summary>
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string value) ? value : defaultValue;
        public static void SetString(string key, string value) { Values[key] = value ?? ""; dirty = true; }

        public static void Save()
        {
            Dictionary<string, string> current = Values;
            string temporary = loadedFrom + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(current, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            File.Move(temporary, loadedFrom, true);
            dirty = false;
        }

        // The host's shutdown: unsaved changes are written, as the player does on quit, and the cache dropped.
        internal static void Unload()
        {
            if (values != null && dirty)
            {
                try { Save(); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { Debug.LogWarning("PlayerPrefs could not be saved: " + e.Message); }
            }
            values = null;
            loadedFrom = null;
            dirty = false;
        }
    }

    // Unity's JSON rules: public fields and [SerializeField] non-public ones (not properties, not
    // [NonSerialized], not static or readonly); nested [Serializable] classes and structs, the
    // engine's structs, arrays and List<T>, enums as numbers, and the primitive types. Nulls are
    // written as empty ("" / [] / an object with default fields); fields missing from the JSON keep
    // the values the constructor gave them.
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, NewLine = "\n", Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, options))
            {
                if (IsComposite(obj.GetType())) WriteObject(writer, obj, 0);
                else { writer.WriteStartObject(); writer.WriteEndObject(); }
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            Type type = typeof(T);
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            JsonDocument document;
            try { document = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                object target = NewInstance(type);
                if (IsComposite(type)) target = Populate(target, type, document.RootElement, 0);
                return (T)target;
            }
        }

        // ---- which fields and types take part

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            bool engineStruct = type.IsValueType && type.Assembly == typeof(JsonUtility).Assembly;
            foreach (Type t in chain)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!field.IsPublic && !engineStruct && field.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializable(field.FieldType)) continue;
                    yield return field;
                }
        }

        static string FieldName(FieldInfo field)
        {
            // An engine struct's auto-property keeps its value in "<name>k__BackingField".
            string name = field.Name;
            return name.StartsWith("<") && name.Contains('>') ? name.Substring(1, name.IndexOf('>') - 1) : name;
        }

        static bool IsPrimitive(Type type) => type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr);

        static bool IsComposite(Type type) =>
            !type.IsPrimitive && !type.IsEnum && type != typeof(string) && !type.IsArray && !IsList(type) && !type.IsAbstract && !type.IsInterface
            && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
            && (type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Assembly == typeof(JsonUtility).Assembly));

        static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        static Type ElementType(Type type) => type.IsArray ? type.GetElementType() : IsList(type) ? type.GetGenericArguments()[0] : null;

        static bool IsSerializable(Type type)
        {
            if (IsPrimitive(type) || type.IsEnum || type == typeof(string)) return true;
            Type element = ElementType(type);
            if (element != null) return (!type.IsArray || type.GetArrayRank() == 1) && ElementType(element) == null && IsSerializable(element);
            return IsComposite(type);
        }

        // ---- writing

        static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            if (depth <= MaxDepth)
                foreach (FieldInfo field in Fields(obj.GetType()))
                {
                    writer.WritePropertyName(FieldName(field));
                    WriteValue(writer, field.FieldType, field.GetValue(obj), depth);
                }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, Type type, object value, int depth)
        {
            if (type == typeof(string)) { writer.WriteStringValue((string)value ?? ""); return; }
            if (type == typeof(bool)) { writer.WriteBooleanValue((bool)value); return; }
            if (type == typeof(float)) { WriteReal(writer, (float)value, (double)(float)value); return; }
            if (type == typeof(double)) { WriteReal(writer, null, (double)value); return; }
            if (type == typeof(ulong)) { writer.WriteNumberValue((ulong)value); return; }
            if (type == typeof(char)) { writer.WriteNumberValue((char)value); return; }
            if (type.IsEnum || IsPrimitive(type)) { writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            Type element = ElementType(type);
            if (element != null)
            {
                writer.WriteStartArray();
                if (value != null) foreach (object item in (IEnumerable)value) WriteValue(writer, element, item, depth);
                writer.WriteEndArray();
                return;
            }
            WriteObject(writer, value ?? NewInstance(type), depth + 1);
        }

        // Shortest text that reads back to the same number; non-finite values go as strings.
        static void WriteReal(Utf8JsonWriter writer, float? single, double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) writer.WriteStringValue(value.ToString(CultureInfo.InvariantCulture));
            else if (single.HasValue) writer.WriteNumberValue(single.Value);
            else writer.WriteNumberValue(value);
        }

        // ---- reading

        static object NewInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        static object Populate(object target, Type type, JsonElement json, int depth)
        {
            if (depth > MaxDepth) return target;
            foreach (FieldInfo field in Fields(type))
            {
                if (!json.TryGetProperty(FieldName(field), out JsonElement property)) continue;
                if (TryRead(field.FieldType, property, field.GetValue(target), depth, out object value)) field.SetValue(target, value);
            }
            return target;
        }

        // Reads one value of the given type; a value of the wrong kind leaves the field as it was.
        static bool TryRead(Type type, JsonElement json, object existing, int depth, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                if (json.ValueKind == JsonValueKind.String) value = json.GetString();
                return json.ValueKind == JsonValueKind.String || json.ValueKind == JsonValueKind.Null;
            }
            if (type == typeof(bool))
            {
                if (json.ValueKind != JsonValueKind.True && json.ValueKind != JsonValueKind.False) return false;
                value = json.GetBoolean();
                return true;
            }
            if (type == typeof(float) || type == typeof(double))
            {
                double number;
                if (json.ValueKind == JsonValueKind.Number) number = json.GetDouble();
                else if (json.ValueKind != JsonValueKind.String || !double.TryParse(json.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return false;
                value = type == typeof(float) ? (object)(float)number : number;
                return true;
            }
            if (type.IsEnum || IsPrimitive(type))
            {
                if (json.ValueKind != JsonValueKind.Number) return false;
                Type integral = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                try
                {
                    object number = integral == typeof(ulong) && json.TryGetUInt64(out ulong big) ? big
                        : json.TryGetInt64(out long whole) ? whole : (object)(long)json.GetDouble();
                    value = integral == typeof(char) ? Convert.ToChar(number, CultureInfo.InvariantCulture) : Convert.ChangeType(number, integral, CultureInfo.InvariantCulture);
                }
                catch (OverflowException) { return false; }
                if (type.IsEnum) value = Enum.ToObject(type, value);
                return true;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                if (json.ValueKind != JsonValueKind.Array) return false;
                var items = new List<object>();
                foreach (JsonElement item in json.EnumerateArray())
                    items.Add(TryRead(element, item, null, depth, out object read) && read != null ? read : Default(element));
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    value = array;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (object item in items) list.Add(item);
                    value = list;
                }
                return true;
            }
            if (json.ValueKind != JsonValueKind.Object) return false;
            value = Populate(existing ?? NewInstance(type), type, json, depth + 1);
            return true;
        }

        static object Default(Type type) => type == typeof(string) ? "" : type.IsValueType ? Activator.CreateInstance(type) : IsComposite(type) ? NewInstance(type) : null;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        static readonly Dictionary<string, Font> builtinFonts = new Dictionary<string, Font>();

        // Textures come from Resources/<path>.png beside the game's assembly, decoded to RGBA with
        // the bottom row first as the engine stores them, and stay readable. Nothing else ships
        // as a resource, so any other type, or a missing file, gives null. The same path gives the
        // same texture until it is destroyed.
        public static T Load<T>(string path) where T : Object
        {
            // Unlike Unity, only PNG textures can be loaded, from a Resources folder on disk
            // beside the game's assembly rather than from built asset bundles.
            if (path == null || !typeof(T).IsAssignableFrom(typeof(Texture2D))) return null;
            string file = Path.Combine(Engine.GameDirectory, "Resources", path.Replace('\\', '/') + ".png");
            if (textures.TryGetValue(file, out Texture2D cached) && cached) return cached as T;
            if (!File.Exists(file)) return null;
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(file), ColorComponents.RedGreenBlueAlpha);
            var pixels = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                int source = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++, source += 4)
                    pixels[y * image.Width + x] = new Color32(image.Data[source], image.Data[source + 1], image.Data[source + 2], image.Data[source + 3]);
            }
            var texture = new Texture2D(image.Width, image.Height, pixels) { name = Path.GetFileName(path) };
            textures[file] = texture;
            return texture as T;
        }

        // The engine's built-in font under either of its names; one font per name.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Only these two font names are known here; any other built-in resource gives null.
            if ((path != "LegacyRuntime.ttf" && path != "Arial.ttf") || !typeof(T).IsAssignableFrom(typeof(Font))) return null;
            if (!builtinFonts.TryGetValue(path, out Font font) || !font)
                builtinFonts[path] = font = new Font(Path.GetFileNameWithoutExtension(path), new[] { "Arial" });
            return font as T;
        }
    }
}
