// Stand-in for the MiniJSON parser, not the real thing: System.Text.Json reads the text into plain objects.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON {
    public static class Json {
        // Dictionary<string, object>, List<object>, string, long, double, bool or null; null for malformed text.
        public static object Deserialize(string json) {
            if (json == null) return null;
            try {
                using (var doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
            } catch (JsonException) {
                return null;
            }
        }

        static object Read(JsonElement e) {
            switch (e.ValueKind) {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Read(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var v in e.EnumerateArray()) list.Add(Read(v));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
