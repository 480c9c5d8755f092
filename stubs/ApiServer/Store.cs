// Part of the back-end stand-in (see Program.cs), not the real server: the in-memory store it
// answers from. JSON records per collection, loaded from seed.json; a collection given in the
// seed as an object (not an array) is a single record. Every write gets a sequence number and a
// time, and deletions are remembered, so `since` (api/sync) and `offset` (/v1/shape) can be
// answered.
using System.Globalization;
using System.Text.Json.Nodes;

namespace ApiServer;

public sealed class Store
{
    private sealed class Row { public required JsonObject Data; public long Seq; public DateTime Time; }
    private sealed record Gone(long Id, long Seq, DateTime Time);
    private sealed class Coll { public List<Row> Rows = new(); public List<Gone> Deleted = new(); public JsonObject? Single; }

    private readonly Dictionary<string, Coll> _colls = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _aliases = new(StringComparer.OrdinalIgnoreCase);
    private long _seq;

    /// <summary>Changes each start; part of the Electric shape id.</summary>
    public string Epoch { get; } = DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);

    public static Store Load(string path)
    {
        var store = new Store();
        var now = DateTime.UtcNow;
        foreach (var (name, node) in JsonNode.Parse(File.ReadAllText(path))!.AsObject())
        {
            // "_aliases" maps a route's collection name onto the collection that holds its rows.
            if (name == "_aliases")
            {
                foreach (var (alias, target) in node!.AsObject())
                    store._aliases[alias] = target!.GetValue<string>();
                continue;
            }
            var coll = new Coll();
            if (node is JsonObject single)
                coll.Single = single.DeepClone().AsObject();
            else
                foreach (var item in node!.AsArray())
                    coll.Rows.Add(new Row { Data = item!.DeepClone().AsObject(), Seq = ++store._seq, Time = now });
            store._colls[name] = coll;
        }
        return store;
    }

    private Coll? Find(string name, bool create)
    {
        if (_aliases.TryGetValue(name, out var target)) name = target;
        if (!_colls.TryGetValue(name, out var coll) && create)
            _colls[name] = coll = new Coll();
        return coll;
    }

    public bool Has(string name) { lock (_colls) return Find(name, false) != null; }

    public bool IsSingle(string name) { lock (_colls) return Find(name, false)?.Single != null; }

    public List<JsonObject> List(string name)
    {
        lock (_colls) return Find(name, true)!.Rows.Select(r => Clone(r.Data)).ToList();
    }

    public JsonObject? Get(string name, long id)
    {
        lock (_colls) return Find(name, true)!.Rows.Where(r => IdOf(r.Data) == id).Select(r => Clone(r.Data)).FirstOrDefault();
    }

    public JsonObject? FindWhere(string name, Func<JsonObject, bool> match)
    {
        lock (_colls) return Find(name, true)!.Rows.Where(r => match(r.Data)).Select(r => Clone(r.Data)).FirstOrDefault();
    }

    /// <summary>Stores a new record under the given id, else the next free id, and returns it.</summary>
    public JsonObject Add(string name, JsonObject data, long? id = null)
    {
        lock (_colls)
        {
            var coll = Find(name, true)!;
            id ??= coll.Rows.Select(r => IdOf(r.Data) ?? 0).Concat(coll.Deleted.Select(d => d.Id)).DefaultIfEmpty(0).Max() + 1;
            var row = Clone(data);
            Set(row, "id", id);
            coll.Rows.Add(new Row { Data = row, Seq = ++_seq, Time = DateTime.UtcNow });
            return Clone(row);
        }
    }

    /// <summary>Copies the given fields onto the record (its id stays); a field given as null stays
    /// as it was, since the screens send partial updates. Null when there is no record.</summary>
    public JsonObject? Update(string name, long? id, JsonObject changes)
    {
        lock (_colls)
        {
            var coll = Find(name, true)!;
            if (id == null)
            {
                if (coll.Single == null) return null;
                Merge(coll.Single, changes);
                return Clone(coll.Single);
            }
            var row = coll.Rows.FirstOrDefault(r => IdOf(r.Data) == id);
            if (row == null) return null;
            Merge(row.Data, changes);
            Set(row.Data, "id", id.Value);
            row.Seq = ++_seq;
            row.Time = DateTime.UtcNow;
            return Clone(row.Data);
        }
    }

    public int DeleteWhere(string name, Func<JsonObject, bool> match)
    {
        lock (_colls)
        {
            var coll = Find(name, true)!;
            var gone = coll.Rows.Where(r => match(r.Data)).ToList();
            foreach (var row in gone)
            {
                coll.Rows.Remove(row);
                coll.Deleted.Add(new Gone(IdOf(row.Data) ?? 0, ++_seq, DateTime.UtcNow));
            }
            return gone.Count;
        }
    }

    public JsonObject? Single(string name)
    {
        lock (_colls) return Find(name, false)?.Single is { } single ? Clone(single) : null;
    }

    /// <summary>Rows written and ids deleted at or after `since` (everything when null), and the
    /// time of this answer, which the client sends back as its next `since`.</summary>
    public (List<JsonObject> Rows, List<long> Deleted, DateTime Now) Changes(string name, DateTime? since)
    {
        lock (_colls)
        {
            var coll = Find(name, true)!;
            var from = since ?? DateTime.MinValue;
            return (coll.Rows.Where(r => r.Time >= from).Select(r => Clone(r.Data)).ToList(),
                    since == null ? new List<long>() : coll.Deleted.Where(d => d.Time >= from).Select(d => d.Id).ToList(),
                    DateTime.UtcNow);
        }
    }

    /// <summary>For an Electric shape: every row as an insert when offset is negative, else what
    /// changed after that offset; and the offset to ask from next time.</summary>
    public (List<(string Operation, JsonObject Row)> Changes, long Offset) Log(string name, long offset)
    {
        lock (_colls)
        {
            var coll = Find(name, true)!;
            var changes = coll.Rows.Where(r => r.Seq > offset)
                .Select(r => (offset < 0 ? "insert" : "update", Clone(r.Data)))
                .Concat(offset < 0 ? [] : coll.Deleted.Where(d => d.Seq > offset).Select(d => ("delete", new JsonObject { ["id"] = d.Id })))
                .ToList();
            return (changes, _seq);
        }
    }

    // ---- JSON helpers (property names are matched ignoring case, as the client reads them) ----

    public static JsonNode? Prop(JsonObject? obj, string key) =>
        obj?.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>A value as text: strings as they are, numbers and booleans as JSON writes them.</summary>
    public static string? Text(JsonNode? node) => node switch
    {
        null => null,
        JsonValue v when v.TryGetValue<string>(out var s) => s,
        JsonValue v => v.ToJsonString(),
        _ => null
    };

    public static long? IdOf(JsonObject obj) =>
        long.TryParse(Text(Prop(obj, "id")), NumberStyles.Number, CultureInfo.InvariantCulture, out var id) ? id : null;

    public static JsonObject Clone(JsonObject obj) => obj.DeepClone().AsObject();

    /// <summary>Sets a field, replacing one whose name differs only in case.</summary>
    public static void Set(JsonObject obj, string key, JsonNode? value)
    {
        var existing = obj.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Key;
        obj[existing ?? key] = value;
    }

    private static void Merge(JsonObject target, JsonObject changes)
    {
        foreach (var (key, value) in changes)
            if (value != null) Set(target, key, value.DeepClone());
    }
}
