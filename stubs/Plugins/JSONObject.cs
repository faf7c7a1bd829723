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

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
        list = new List<JSONObject>();
        if (t == Type.OBJECT) keys = new List<string>();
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
            // The number's value is not kept, so a parsed number writes as 0 in ToString, unlike
            // the JSONObject plug-in, which stores the parsed value.
            case JsonValueKind.Number: type = Type.NUMBER; break;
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

    public bool HasField(string key) => keys != null && keys.Contains(key);

    public void Add(JSONObject value) => list.Add(value);

    public void AddField(string name, JSONObject value)
    {
        keys.Add(name);
        list.Add(value);
    }

    public void AddField(string name, string value) => AddField(name, value == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = value });
    public void AddField(string name, int value) => AddField(name, new JSONObject { type = Type.NUMBER, _number = value });

    public override string ToString()
    {
        var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            Write(writer);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    private void Write(Utf8JsonWriter w)
    {
        switch (type)
        {
            case Type.STRING: w.WriteStringValue(str); break;
            case Type.NUMBER: w.WriteNumberValue((long)_number); break;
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
            // BOOL also lands here and is written as null, unlike the plug-in, which prints true
            // or false.
            default: w.WriteNullValue(); break;
        }
    }
}
