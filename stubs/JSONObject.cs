// Stand-in for the Unity asset JSONObject: the members TIM's code calls, on System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

/// <summary>
/// Adds a deep copy and throws on a null item, while the Unity asset skips a null item and adds the
/// item itself, so its later changes show in the array.
/// </summary>
public class JSONObject
{
    private JsonNode node;

    public JSONObject()
    {
    }

    public JSONObject(string text)
    {
        node = JsonNode.Parse(text);
    }

    private JSONObject(JsonNode node)
    {
        this.node = node;
    }

    public JSONObject this[string name]
    {
        get
        {
            return HasField(name) ? new JSONObject(node[name]) : null;
        }
    }

    public List<JSONObject> list
    {
        get
        {
            if (node is JsonArray)
                return node.AsArray().Select(item => new JSONObject(item)).ToList();
            if (node is JsonObject)
                return node.AsObject().Select(member => new JSONObject(member.Value)).ToList();
            return null;
        }
    }

    public string str
    {
        get
        {
            string text;
            return node is JsonValue && node.AsValue().TryGetValue(out text) ? text : null;
        }
    }

    public float n
    {
        get
        {
            float number;
            return node is JsonValue && node.AsValue().TryGetValue(out number) ? number : 0;
        }
    }

    public float f
    {
        get
        {
            return n;
        }
    }

    public bool HasField(string name)
    {
        return node is JsonObject && node.AsObject().ContainsKey(name);
    }

    public void Add(JSONObject item)
    {
        Array().Add(item.node == null ? null : item.node.DeepClone());
    }

    public void Add(string item)
    {
        Array().Add(item);
    }

    private JsonArray Array()
    {
        if (!(node is JsonArray))
            node = new JsonArray();
        return node.AsArray();
    }

    public override string ToString()
    {
        return node == null ? "null" : node.ToJsonString();
    }
}
