using System;
using System.IO;

namespace ZalneVan;

/// <summary>
/// One place for every file the launcher and the Node.js backend share, so ConfigManager and
/// ServerProcess always agree on where the settings live.
/// </summary>
public static class Paths
{
    public static string AppDataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), nameof(ZalneVan));

    /// <summary>
    /// The AppData copy of AppConfig.
    /// </summary>
    public static string ConfigFile => Path.Combine(AppDataFolder, "config.json");

    /// <summary>
    /// The folder the program runs from, where the Node.js backend lives.
    /// </summary>
    public static string RootFolder => AppContext.BaseDirectory;

    /// <summary>
    /// The root copy of AppConfig; named apart from BackendConfigFile, since Save writes both.
    /// </summary>
    public static string RootConfigFile => Path.Combine(RootFolder, "appconfig.json");

    /// <summary>
    /// The file the Node.js backend reads its settings from.
    /// </summary>
    public static string BackendConfigFile => Path.Combine(RootFolder, "config.json");

    public static string DatabaseFile => Path.Combine(RootFolder, "cbt_system.db");
}
