// Replacement for Easy Save 3 (ES3) on Newtonsoft.Json: keys and values in one JSON save file in
// Application.persistentDataPath. Load without a default throws for a missing key, as Easy Save does.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class ES3
{
    static string FilePath => Path.Combine(Application.persistentDataPath, "SaveFile.es3");

    static JObject Read() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

    public static void Save<T>(string key, T value)
    {
        var data = Read();
        data[key] = JToken.FromObject(value);
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, data.ToString());
    }

    public static T Load<T>(string key)
    {
        if (!Read().TryGetValue(key, out var value))
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"SaveFile.es3\"");
        return value.ToObject<T>();
    }

    public static T Load<T>(string key, T defaultValue) => Read().TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue;
}
