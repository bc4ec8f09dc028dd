/*
 * Checks how ConfigManager.Load chooses, repairs and writes the settings files, each test starting
 * from the empty disk that the SettingsFiles base class leaves. The cases cover a first run with
 * no files, a root copy that outranks the AppData copy, and unreadable JSON that stops the load.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace ZalneVan.Tests;

public class ConfigManagerTests : SettingsFiles
{
    [Fact]
    public void FirstRunWritesDefaultsAndBackendConfig()
    {
        // With no file present, Load falls back to defaults and writes the AppData, root and
        // backend copies; the backend copy uses snake_case keys and has no custom_css key.
        var config = new ConfigManager().Load();

        Assert.Equal(8059, config.Server.Port);
        Assert.Equal(Paths.DatabaseFile, config.Database.Sqlite.Database);
        Assert.True(File.Exists(Paths.ConfigFile));
        Assert.True(File.Exists(Paths.RootConfigFile));
        var backend = JsonNode.Parse(File.ReadAllText(Paths.BackendConfigFile))!;
        Assert.False((bool)backend["server"]!["auto_start"]!);
        Assert.Equal("Student Portal", (string?)backend["branding"]!["login_page_title"]);
        Assert.Equal(Paths.DatabaseFile, (string?)backend["paths"]!["database_file"]);
        Assert.False(backend["branding"]!.AsObject().ContainsKey("custom_css"));
    }

    [Fact]
    public void RootFileWinsIsNormalizedAndCopiedToAppData()
    {
        Directory.CreateDirectory(Paths.AppDataFolder);
        File.WriteAllText(Paths.ConfigFile, """{ "branding": { "center_name": "From AppData" } }""");
        // Both copies exist here; the root one should win, and its mixed-case type and port 70000,
        // above the TCP limit of 65535, test normalization.
        File.WriteAllText(Paths.RootConfigFile,
            """{ "database": { "type": "MySQL" }, "server": { "port": 70000 }, "branding": { "center_name": "From root" } }""");

        var config = new ConfigManager().Load();

        Assert.Equal("From root", config.Branding.CenterName);
        Assert.Equal("mysql", config.Database.Type);
        // The out-of-range port comes back as the default 8059.
        Assert.Equal(8059, config.Server.Port);
        // The AppData copy is overwritten with the normalized root values.
        var appData = JsonNode.Parse(File.ReadAllText(Paths.ConfigFile))!;
        Assert.Equal("From root", (string?)appData["branding"]!["center_name"]);
        Assert.Equal("mysql", (string?)appData["database"]!["type"]);
    }

    [Fact]
    public void UnreadableFileWithNoReadableCopyStopsLoadAndIsKept()
    {
        Directory.CreateDirectory(Paths.AppDataFolder);
        File.WriteAllText(Paths.ConfigFile, "{ not json");

        // A broken AppData file with no root copy throws InvalidDataException naming the path,
        // leaving that file untouched and writing no backend config.
        var error = Assert.Throws<InvalidDataException>(() => new ConfigManager().Load());

        Assert.Contains(Paths.ConfigFile, error.Message);
        Assert.Equal("{ not json", File.ReadAllText(Paths.ConfigFile));
        Assert.False(File.Exists(Paths.BackendConfigFile));

        File.Delete(Paths.ConfigFile);
        File.WriteAllText(Paths.RootConfigFile, "{ not json");

        // A broken root file lets the parser's JsonException through, again without rewriting the
        // file.
        Assert.ThrowsAny<JsonException>(() => new ConfigManager().Load());
        Assert.Equal("{ not json", File.ReadAllText(Paths.RootConfigFile));
    }
}
