/*
 * Loads and saves the application settings as two copies of the same JSON file, one under the
 * AppData folder and one under the root folder, plus a separate backend file built from them. Load
 * reads the root copy if it can, else the AppData copy, else builds defaults. Whichever copy is
 * read is normalized and written to the other location. Save normalizes the caller's object in
 * place and writes all three files, and each write swallows its own errors, so a caller never
 * learns that a write failed. EnsureStorage has to run before any write, because SaveToAppData
 * does not create its folder.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalneVan;

public class ConfigManager
{
    /// <summary>
    /// Used for both AppConfig copies. The JsonPropertyName on every AppConfig property overrides
    /// the camel-case policy, so keys stay snake_case. Case-insensitive reading accepts Auto_Start
    /// for auto_start, and null properties are left out when writing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Precedence: a readable root file wins and is copied to AppData; otherwise the AppData file
    /// is copied to root; otherwise defaults are created and saved. A file that can't be read,
    /// with no readable copy, throws and is left as it is.
    /// </summary>
    public AppConfig Load()
    {
        // Creates both folders so the later writes have a directory; a failure here is not caught
        // and ends Load with that exception.
        EnsureStorage();

        // Try to load from the root directory first
        if (File.Exists(Paths.RootConfigFile))
        {
            // The when filter is checked as the exception passes. If an AppData file exists, the
            // error is dropped; if none does, the exception leaves Load unchanged, so a corrupt
            // root file on its own is never replaced by defaults.
            try
            {
                var rootText = File.ReadAllText(Paths.RootConfigFile);
                // A bad root file is silently ignored when there is an AppData copy to use instead,
                // and the root file is overwritten later by SaveToRoot.
                var rootConfig = JsonSerializer.Deserialize<AppConfig>(rootText, JsonOptions);
                // Deserialize returns null when the file holds the JSON literal null; that case
                // skips this branch and goes on to the AppData copy.
                if (rootConfig is not null)
                {
                    Normalize(rootConfig);
                    // Sync to AppData
                    SaveToAppData(rootConfig);
                    // This path writes only the AppData copy; the backend file is rewritten only
                    // through Save.
                    return rootConfig;
                }
            }
            catch (Exception) when (File.Exists(Paths.ConfigFile))
            {
                // Ignore errors, fall through to AppData config
            }
        }

        // Fall back to AppData config
        if (!File.Exists(Paths.ConfigFile))
        {
            // Reached when no AppData file exists and the root copy is missing or holds null, so
            // defaults are built from scratch.
            var defaultConfig = CreateDefaultConfig();
            // Save writes all three files, so a first run also produces the backend file.
            Save(defaultConfig);
            return defaultConfig;
        }

        // Any exception from reading, parsing or normalizing in this block becomes the
        // InvalidDataException below; SaveToRoot swallows its own errors, so it never triggers
        // that.
        try
        {
            var text = File.ReadAllText(Paths.ConfigFile);
            var config = JsonSerializer.Deserialize<AppConfig>(text, JsonOptions);
            if (config is not null)
            {
                Normalize(config);
                // Sync to root directory
                SaveToRoot(config);
                // Only the root copy is rewritten here, and the backend file keeps whatever
                // content it had.
                return config;
            }
        }
        catch (Exception ex)
        {
            // Defaults written over an unreadable file would lose every saved setting, so the
            // file is kept and the error names it.
            throw new InvalidDataException(
                $"{Paths.ConfigFile} could not be read: {ex.Message}", ex);
        }

        // An AppData file whose content is the JSON literal null holds no settings, and is
        // replaced by defaults.
        var fallback = CreateDefaultConfig();
        Save(fallback);
        return fallback;
    }

    /// <summary>
    /// Normalize changes the caller's object in place, so after Save the caller also sees repaired
    /// values such as a reset port. The three writes are independent: one failing does not stop the
    /// others.
    /// </summary>
    public void Save(AppConfig config)
    {
        // This call is the only step in Save that can throw, since all three writes below catch
        // their own exceptions.
        EnsureStorage();
        Normalize(config);

        // Save to both locations for compatibility
        SaveToAppData(config);
        SaveToRoot(config);
        
        // Also save backend config.json in root directory for Node.js server
        SaveBackendConfig(config);
    }
    
    /// <summary>
    /// Writes the full normalized AppConfig with JsonOptions. A missing folder makes the write
    /// throw, and the error is discarded.
    /// </summary>
    private void SaveToAppData(AppConfig config)
    {
        try
        {
            var json = JsonSerializer.Serialize(config, JsonOptions);
            File.WriteAllText(Paths.ConfigFile, json);
        }
        catch (Exception)
        {
            // Ignore save errors
        }
    }
    
    private void SaveToRoot(AppConfig config)
    {
        try
        {
            // Unlike SaveToAppData, this creates its own folder, so it can write even when
            // EnsureStorage has not run first.
            if (!Directory.Exists(Paths.RootFolder))
            {
                Directory.CreateDirectory(Paths.RootFolder);
            }
            var json = JsonSerializer.Serialize(config, JsonOptions);
            File.WriteAllText(Paths.RootConfigFile, json);
        }
        catch (Exception)
        {
            // Ignore save errors
        }
    }
    
    /// <summary>
    /// Builds an anonymous object whose member names are the backend's JSON keys, copying each
    /// field by hand; a property added to AppConfig reaches this file only if a line is added here.
    /// The paths section comes from Paths, not from the config.
    /// </summary>
    private void SaveBackendConfig(AppConfig config)
    {
        try
        {
            // Create backend config.json with server-specific settings (lowercase fields as expected by Node.js)
            var backendConfig = new
            {
                database = new
                {
                    type = config.Database.Type,
                    sqlite = new { database = config.Database.Sqlite.Database },
                    mysql = new 
                    { 
                        host = config.Database.Mysql.Host,
                        port = config.Database.Mysql.Port,
                        username = config.Database.Mysql.Username,
                        password = config.Database.Mysql.Password,
                        database = config.Database.Mysql.Database
                    },
                    postgresql = new 
                    { 
                        host = config.Database.Postgresql.Host,
                        port = config.Database.Postgresql.Port,
                        username = config.Database.Postgresql.Username,
                        password = config.Database.Postgresql.Password,
                        database = config.Database.Postgresql.Database
                    }
                },
                server = new 
                { 
                    port = config.Server.Port, 
                    host = config.Server.Host,
                    auto_start = config.Server.AutoStart
                },
                security = new
                {
                    access_code = config.Security.AccessCode,
                    admin_username = config.Security.AdminUsername,
                    admin_password = config.Security.AdminPassword,
                    default_student_password = config.Security.DefaultStudentPassword
                },
                features = new
                {
                    auto_launch_browser = config.Features.AutoLaunchBrowser,
                    minimize_to_tray = config.Features.MinimizeToTray,
                    start_minimized = config.Features.StartMinimized
                },
                branding = new
                {
                    center_name = config.Branding.CenterName,
                    center_address = config.Branding.CenterAddress,
                    center_phone = config.Branding.CenterPhone,
                    center_email = config.Branding.CenterEmail,
                    logo_path = config.Branding.LogoPath,
                    favicon_path = config.Branding.FaviconPath,
                    primary_color = config.Branding.PrimaryColor,
                    secondary_color = config.Branding.SecondaryColor,
                    exam_title_prefix = config.Branding.ExamTitlePrefix,
                    show_center_name_on_exam = config.Branding.ShowCenterNameOnExam,
                    show_logo_on_exam = config.Branding.ShowLogoOnExam,
                    show_timer_on_exam = config.Branding.ShowTimerOnExam,
                    show_question_numbers = config.Branding.ShowQuestionNumbers,
                    allow_question_palette = config.Branding.AllowQuestionPalette,
                    show_results_immediately = config.Branding.ShowResultsImmediately,
                    custom_footer_text = config.Branding.CustomFooterText,
                    exam_instructions = config.Branding.ExamInstructions,
                    welcome_message = config.Branding.WelcomeMessage,
                    login_page_title = config.Branding.LoginPageTitle,
                    login_page_subtitle = config.Branding.LoginPageSubtitle,
                    login_page_footer = config.Branding.LoginPageFooter,
                    login_background_color = config.Branding.LoginBackgroundColor,
                    login_button_color = config.Branding.LoginButtonColor,
                    login_button_text_color = config.Branding.LoginButtonTextColor,
                    login_background_image = config.Branding.LoginBackgroundImage,
                    login_background_image_position = config.Branding.LoginBackgroundImagePosition,
                    login_background_opacity = config.Branding.LoginBackgroundOpacity,
                    login_coverpage_title = config.Branding.LoginCoverpageTitle,
                    login_coverpage_subtitle = config.Branding.LoginCoverpageSubtitle,
                    login_coverpage_enabled = config.Branding.LoginCoverpageEnabled
                },
                paths = new
                {
                    schema_file = Paths.BackendConfigFile,
                    database_file = Paths.DatabaseFile,
                    data_directory = Paths.RootFolder,
                    views_directory = Paths.RootFolder
                }
            };
            
            // These are separate options. The CamelCase policy lowercases only a leading capital,
            // and these member names already start in lowercase, so auto_start is written
            // unchanged. Because WhenWritingNull is not set, a null string is written as null
            // instead of being left out.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
            
            var json = JsonSerializer.Serialize(backendConfig, options);
            // The target is Paths.BackendConfigFile, the same value written as paths.schema_file
            // above.
            File.WriteAllText(Paths.BackendConfigFile, json);
        }
        catch (Exception)
        {
            // Ignore save errors
        }
    }

    /// <summary>
    /// Directory.CreateDirectory also creates missing parent folders and does nothing for a folder
    /// that exists, so the Exists checks only save a call.
    /// </summary>
    private static void EnsureStorage()
    {
        if (!Directory.Exists(Paths.AppDataFolder))
        {
            Directory.CreateDirectory(Paths.AppDataFolder);
        }

        if (!Directory.Exists(Paths.RootFolder))
        {
            Directory.CreateDirectory(Paths.RootFolder);
        }
    }

    /// <summary>
    /// Sets every field explicitly, including the SQLite path taken from Paths.DatabaseFile; the
    /// MySQL and PostgreSQL values differ from the class initializers used when a file omits those
    /// keys.
    /// </summary>
    private static AppConfig CreateDefaultConfig()
    {
        return new AppConfig
        {
            Database = new DatabaseConfig
            {
                Type = "sqlite",
                Sqlite = new SqliteConfig
                {
                    Database = Paths.DatabaseFile
                },
                Mysql = new MySqlConfig
                {
                    Host = "localhost",
                    Port = 3306,
                    Username = "root",
                    Password = "",
                    Database = "cbt_system"
                },
                Postgresql = new PostgreSqlConfig
                {
                    Host = "localhost",
                    Port = 5432,
                    Username = "postgres",
                    Password = "",
                    Database = "cbt_system"
                }
            },
            Server = new ServerConfig
            {
                Port = 8059,
                Host = "0.0.0.0",
                AutoStart = false
            },
            Security = new SecurityConfig
            {
                AccessCode = "123456",
                AdminUsername = "admin",
                AdminPassword = "admin123",
                DefaultStudentPassword = "12345678"
            },
            Features = new FeaturesConfig
            {
                AutoLaunchBrowser = true,
                MinimizeToTray = true,
                StartMinimized = false
            },
            Branding = new BrandingConfig
            {
                CenterName = "ZalneVan Examination Center",
                CenterAddress = "",
                CenterPhone = "",
                CenterEmail = "",
                PrimaryColor = "#2196F3",
                SecondaryColor = "#1A237E",
                ShowCenterNameOnExam = true,
                ShowLogoOnExam = true,
                ShowTimerOnExam = true,
                ShowQuestionNumbers = true,
                AllowQuestionPalette = true,
                ShowResultsImmediately = false,
                CustomFooterText = "Powered by ZalneVan Technologies",
                ExamInstructions = "Please read each question carefully before answering.",
                WelcomeMessage = "Welcome to the Examination Portal",
                LoginPageTitle = "Student Portal",
                LoginPageSubtitle = "Sign in to access your exams",
                LoginPageFooter = "This software is powered by ZalneVan Technologies",
                LoginBackgroundColor = "#FFFFFF",
                LoginButtonColor = "#1A237E",
                LoginButtonTextColor = "#FFFFFF",
                LoginBackgroundImage = "",
                LoginBackgroundImagePosition = "center",
                LoginBackgroundOpacity = 1.0,
                LoginCoverpageTitle = "",
                LoginCoverpageSubtitle = "",
                LoginCoverpageEnabled = false
            }
        };
    }

    /// <summary>
    /// Repairs a deserialized or caller-supplied config in place. The null-coalescing assignments
    /// restore sections set to null by an explicit JSON null; the inner three run only after
    /// Database is known to be non-null.
    /// </summary>
    private static void Normalize(AppConfig config)
    {
        config.Database ??= new DatabaseConfig();
        config.Database.Sqlite ??= new SqliteConfig();
        config.Database.Mysql ??= new MySqlConfig();
        config.Database.Postgresql ??= new PostgreSqlConfig();
        config.Server ??= new ServerConfig();
        config.Security ??= new SecurityConfig();
        config.Features ??= new FeaturesConfig();
        config.Branding ??= new BrandingConfig();

        // Ensure a database path is set
        if (string.IsNullOrWhiteSpace(config.Database.Sqlite.Database))
        {
            // Only blank or whitespace paths are replaced; any other text is kept without
            // checking.
            config.Database.Sqlite.Database = Paths.DatabaseFile;
        }

        // For example, 0, -1 and 70000 reset to 8059, while 1 and 65535 are kept.
        if (config.Server.Port <= 0 || config.Server.Port > 65535)
        {
            config.Server.Port = 8059;
        }

        // Only null is replaced, so an empty Host string survives normalization.
        config.Server.Host ??= "0.0.0.0";

        // Nothing is trimmed: MySQL becomes mysql and an all-space value becomes sqlite, but a
        // value with a leading space keeps that space after lowercasing.
        config.Database.Type = string.IsNullOrWhiteSpace(config.Database.Type)
            ? "sqlite"
            : config.Database.Type.ToLowerInvariant();
    }
}
