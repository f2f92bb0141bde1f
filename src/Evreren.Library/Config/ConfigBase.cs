/*
 * Loads and saves one JSON settings object per derived type in the roaming application data
 * folder, with the file named after the type. Get returns a default instance when the file is
 * missing or holds JSON null.
 */
using System;
using System.IO;
using System.Text.Json;

namespace Evreren.Library.Config;

/// <summary>
/// 型ごとに一つの設定ファイル（アプリケーションデータ\Evreren\{型名}.json）
/// </summary>
public abstract class ConfigBase<T> where T : ConfigBase<T>, new()
{
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evreren", $"{typeof(T).Name}.json");

    public static T Get()
    {
        var path = FilePath;
        return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T() : new T();
    }

    public void Save()
    {
        var path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Casting to T makes the serializer write the derived type's properties, not only the
        // base's.
        File.WriteAllText(path, JsonSerializer.Serialize((T)this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
