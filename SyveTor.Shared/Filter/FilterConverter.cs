/*
 * Serialises filters to compact Newtonsoft.Json text without indentation and reads them back into
 * the given filter type.
 */
using Newtonsoft.Json;

namespace SyveTor.Shared.Filter;

public static class FilterConverter
{
    private static readonly JsonSerializerSettings Settings = new()
    {
        Formatting = Formatting.None
    };

    public static string ToJson<T>(T filter) where T : IFilter
    {
        return JsonConvert.SerializeObject(filter, Settings);
    }

    public static T FromJson<T>(string json) where T : IFilter
    {
        // The null-forgiving operator checks nothing: the JSON literal null deserialises to null,
        // and malformed input throws a Json.NET exception.
        return JsonConvert.DeserializeObject<T>(json, Settings)!;
    }
}
