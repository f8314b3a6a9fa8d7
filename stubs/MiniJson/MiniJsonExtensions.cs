// Stand-in for MiniJSON's string extension hashtableFromJson: parses with System.Text.Json into Hashtable (objects), ArrayList (arrays), double, string, bool and null.
using System.Collections;
using System.Text.Json;

public static class MiniJsonExtensions
{
    public static Hashtable hashtableFromJson(this string json)
    {
        if (json == null)
            return null;
        try
        {
            using (JsonDocument document = JsonDocument.Parse(json))
                return Convert(document.RootElement) as Hashtable;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static object Convert(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var table = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject())
                    table[p.Name] = Convert(p.Value);
                return table;
            case JsonValueKind.Array:
                var list = new ArrayList();
                foreach (JsonElement item in e.EnumerateArray())
                    list.Add(Convert(item));
                return list;
            case JsonValueKind.Number:
                return e.GetDouble();
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}
