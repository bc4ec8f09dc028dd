using System;
using System.IO;
using Xunit;

namespace ZalneVan.Tests;

/// <summary>
/// The tests share the real settings files on disk, so they run one at a time, each starting
/// with none of them and leaving none behind.
/// </summary>
[Collection(nameof(SettingsFiles))]
public abstract class SettingsFiles : IDisposable
{
    protected SettingsFiles() => Dispose();

    public void Dispose()
    {
        if (Directory.Exists(Paths.AppDataFolder))
        {
            Directory.Delete(Paths.AppDataFolder, recursive: true);
        }
        File.Delete(Paths.RootConfigFile);
        File.Delete(Paths.BackendConfigFile);
    }
}
