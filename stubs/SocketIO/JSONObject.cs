// Stand-in for the JSONObject class that comes with the engine's socket.io plugin: a small JSON
// tree (objects keep their field order) with the members the game calls. Printing and parsing
// hand on to System.Text.Json. A string's `str` is its text as written in the JSON, escapes and all
// (the game unescapes it where it needs), and goes out as written.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    private Type _Type;
    private double _Number;
    private bool _Bool;
    private readonly List<string> _Keys = new List<string>();
    private readonly List<JSONObject> _List = new List<JSONObject>();

    public string str;

    public JSONObject() : this(Type.OBJECT) { }

    public JSONObject(Type type)
    {
        _Type = type;
    }

    public JSONObject(bool b)
    {
        _Type = Type.BOOL;
        _Bool = b;
    }

    private JSONObject(double n)
    {
        _Type = Type.NUMBER;
        _Number = n;
    }

    public static JSONObject CreateStringObject(string s)
    {
        return s == null ? new JSONObject(Type.NULL) : new JSONObject(Type.STRING) { str = s };
    }

    public int Count => _List.Count;

    public JSONObject this[int index] => _List[index];

    public JSONObject this[string name]
    {
        get
        {
            int i = _Keys.IndexOf(name);
            return i < 0 ? null : _List[i];
        }
        set
        {
            int i = _Keys.IndexOf(name);
            if (i >= 0)
            {
                _List[i] = value;
                return;
            }
            _Type = Type.OBJECT;
            _Keys.Add(name);
            _List.Add(value);
        }
    }

    public void AddField(string name, string value) => this[name] = CreateStringObject(value);
    public void AddField(string name, int value) => this[name] = new JSONObject(value);
    public void AddField(string name, bool value) => this[name] = new JSONObject(value);
    public void AddField(string name, JSONObject value) => this[name] = value;

    public void Add(JSONObject value)
    {
        _Type = Type.ARRAY;
        _List.Add(value);
    }

    public bool HasField(string name) => _Keys.Contains(name);

    public void GetField(ref bool field, string name)
    {
        JSONObject value = this[name];
        if (value != null && value._Type == Type.BOOL) field = value._Bool;
    }

    public void GetField(ref string field, string name)
    {
        JSONObject value = this[name];
        if (value != null && value._Type == Type.STRING) field = value.str;
    }

    internal JsonNode ToNode()
    {
        switch (_Type)
        {
            case Type.STRING: return JsonNode.Parse("\"" + str + "\"");
            case Type.NUMBER: return _Number == (long)_Number ? JsonValue.Create((long)_Number) : JsonValue.Create(_Number);
            case Type.BOOL: return JsonValue.Create(_Bool);
            case Type.ARRAY:
                JsonArray array = new JsonArray();
                foreach (JSONObject item in _List) array.Add(item?.ToNode());
                return array;
            case Type.OBJECT:
                JsonObject obj = new JsonObject();
                for (int i = 0; i < _Keys.Count; i++) obj[_Keys[i]] = _List[i]?.ToNode();
                return obj;
            default: return null;
        }
    }

    internal static JSONObject FromNode(JsonNode node)
    {
        switch (node)
        {
            case JsonObject obj:
                JSONObject o = new JSONObject(Type.OBJECT);
                foreach (KeyValuePair<string, JsonNode> field in obj) o[field.Key] = FromNode(field.Value);
                return o;
            case JsonArray array:
                JSONObject a = new JSONObject(Type.ARRAY);
                foreach (JsonNode item in array) a.Add(FromNode(item));
                return a;
            case JsonValue value when value.TryGetValue(out JsonElement e) && e.ValueKind == JsonValueKind.String:
                return CreateStringObject(e.GetRawText()[1..^1]);
            case JsonValue value when value.TryGetValue(out bool b): return new JSONObject(b);
            case JsonValue value: return new JSONObject(value.GetValue<double>());
            default: return new JSONObject(Type.NULL);
        }
    }

    public override string ToString() => ToNode()?.ToJsonString() ?? "null";
}
