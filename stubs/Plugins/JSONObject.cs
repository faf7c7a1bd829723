// Stand-in for the JSONObject plug-in (engine host, not the plug-in's code): parses with System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    private double _number;
    public bool b;

    public float n => (float)_number;
    public float f => (float)_number;
    public long i => (long)_number;
    public bool IsNull => type == Type.NULL;
    public int Count => list == null ? -1 : list.Count;

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.OBJECT || t == Type.ARRAY)
        {
            list = new List<JSONObject>();
            if (t == Type.OBJECT) keys = new List<string>();
        }
    }

    public JSONObject(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(text))
                Read(doc.RootElement);
        }
        catch (JsonException)
        {
            type = Type.NULL;
        }
    }

    private JSONObject(JsonElement element) { Read(element); }

    private void Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
            case JsonValueKind.Number: type = Type.NUMBER; _number = e.GetDouble(); break;
            case JsonValueKind.True: case JsonValueKind.False: type = Type.BOOL; b = e.GetBoolean(); break;
            case JsonValueKind.Array:
                type = Type.ARRAY; list = new List<JSONObject>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
                break;
            case JsonValueKind.Object:
                type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>();
                foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(new JSONObject(p.Value)); }
                break;
            default: type = Type.NULL; break;
        }
    }

    public JSONObject this[string key]
    {
        get
        {
            if (keys == null) return null;
            int index = keys.IndexOf(key);
            return index < 0 ? null : list[index];
        }
    }

    public JSONObject this[int index] => list[index];

    public bool HasField(string key) => keys != null && keys.Contains(key);

    public JSONObject GetField(string key) => this[key];

    public void Add(JSONObject value)
    {
        if (type != Type.ARRAY) { type = Type.ARRAY; list = new List<JSONObject>(); keys = null; }
        list.Add(value ?? new JSONObject());
    }

    public void AddField(string name, JSONObject value)
    {
        if (type != Type.OBJECT) { type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>(); }
        keys.Add(name);
        list.Add(value ?? new JSONObject());
    }

    public void AddField(string name, string value) => AddField(name, value == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = value });
    public void AddField(string name, int value) => AddField(name, new JSONObject { type = Type.NUMBER, _number = value });
    public void AddField(string name, long value) => AddField(name, new JSONObject { type = Type.NUMBER, _number = value });
    public void AddField(string name, float value) => AddField(name, new JSONObject { type = Type.NUMBER, _number = value });
    public void AddField(string name, bool value) => AddField(name, new JSONObject { type = Type.BOOL, b = value });

    public override string ToString() => Print(false);

    public string Print(bool pretty = false)
    {
        var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = pretty, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            Write(writer);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    private void Write(Utf8JsonWriter w)
    {
        switch (type)
        {
            case Type.STRING: w.WriteStringValue(str); break;
            case Type.NUMBER:
                if (_number == System.Math.Floor(_number) && System.Math.Abs(_number) < 1e15) w.WriteNumberValue((long)_number);
                else w.WriteNumberValue(_number);
                break;
            case Type.BOOL: w.WriteBooleanValue(b); break;
            case Type.ARRAY:
                w.WriteStartArray();
                foreach (JSONObject item in list) item.Write(w);
                w.WriteEndArray();
                break;
            case Type.OBJECT:
                w.WriteStartObject();
                for (int k = 0; k < list.Count; k++) { w.WritePropertyName(keys[k]); list[k].Write(w); }
                w.WriteEndObject();
                break;
            default: w.WriteNullValue(); break;
        }
    }
}
