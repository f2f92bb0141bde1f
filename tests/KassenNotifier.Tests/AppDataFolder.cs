/*
 * Points the configuration folder at a fresh temporary directory once, before any test in the
 * assembly runs, so saved settings stay out of the user's own folder.
 */
using System.Runtime.CompilerServices;

namespace KassenNotifier.Tests;

internal static class AppDataFolder
{
    /// <summary>
    /// 設定ファイル（ConfigBase）を一時フォルダに置く。Linux の ApplicationData は XDG_CONFIG_HOME
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryFolder()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
    }
}
