/*
 * Plain settings classes that System.Text.Json reads and writes, one per section, nested under
 * AppConfig: database engine and connection details, server address and port, login credentials,
 * desktop behaviour, and exam-page branding. Each property has a JsonPropertyName, so its JSON key
 * is snake_case whatever naming policy the serializer uses. Each property initializer supplies the
 * value kept when a key is missing from the file. Section objects start non-null, but an explicit
 * JSON null replaces one with null, which is why ConfigManager.Normalize recreates the sections
 * after a load.
 */
using System.Text.Json.Serialization;

namespace ZalneVan;

public class DatabaseConfig
{
    /// <summary>
    /// Type names the engine as free text; Normalize lowercases it and turns a blank value into
    /// sqlite, so MySQL is stored as mysql.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; set; } = "sqlite";

    [JsonPropertyName("sqlite")]
    public SqliteConfig Sqlite { get; set; } = new SqliteConfig();

    [JsonPropertyName("mysql")]
    public MySqlConfig Mysql { get; set; } = new MySqlConfig();

    [JsonPropertyName("postgresql")]
    public PostgreSqlConfig Postgresql { get; set; } = new PostgreSqlConfig();
}

/// <summary>
/// An empty Database here is replaced with Paths.DatabaseFile by Normalize, so a normalized config
/// always carries a SQLite path.
/// </summary>
public class SqliteConfig
{
    [JsonPropertyName("database")]
    public string Database { get; set; } = string.Empty;
}

/// <summary>
/// These initializers apply only when a file omits a key; CreateDefaultConfig sets its own values
/// instead, a root username and a cbt_system database, so the two sets of defaults differ.
/// </summary>
public class MySqlConfig
{
    [JsonPropertyName("host")]
    public string Host { get; set; } = "localhost";

    /// <summary>
    /// 3306 is the usual MySQL port; Normalize applies no range check here, only to Server.Port.
    /// </summary>
    [JsonPropertyName("port")]
    public int Port { get; set; } = 3306;

    [JsonPropertyName("username")]
    public string Username { get; set; } = string.Empty;

    [JsonPropertyName("password")]
    public string Password { get; set; } = string.Empty;

    [JsonPropertyName("database")]
    public string Database { get; set; } = string.Empty;
}

/// <summary>
/// The username initializer matches CreateDefaultConfig, but Database is empty here and cbt_system
/// in a freshly generated file.
/// </summary>
public class PostgreSqlConfig
{
    [JsonPropertyName("host")]
    public string Host { get; set; } = "localhost";

    /// <summary>
    /// 5432 is the usual PostgreSQL port, and like the MySQL port it is not range-checked.
    /// </summary>
    [JsonPropertyName("port")]
    public int Port { get; set; } = 5432;

    [JsonPropertyName("username")]
    public string Username { get; set; } = "postgres";

    [JsonPropertyName("password")]
    public string Password { get; set; } = string.Empty;

    [JsonPropertyName("database")]
    public string Database { get; set; } = string.Empty;
}

public class ServerConfig
{
    [JsonPropertyName("auto_start")]
    public bool AutoStart { get; set; }

    /// <summary>
    /// Normalize resets any Port outside 1 to 65535 to 8059; 0 or 70000 become 8059, while 443 is
    /// kept.
    /// </summary>
    [JsonPropertyName("port")]
    public int Port { get; set; } = 8059;

    [JsonPropertyName("host")]
    public string Host { get; set; } = "0.0.0.0";
}

/// <summary>
/// The same default values are repeated in CreateDefaultConfig, so a changed default has to be made
/// in both places to hold for new files and for files missing the key.
/// </summary>
public class SecurityConfig
{
    [JsonPropertyName("access_code")]
    public string AccessCode { get; set; } = "123456";

    [JsonPropertyName("admin_username")]
    public string AdminUsername { get; set; } = "admin";

    [JsonPropertyName("admin_password")]
    public string AdminPassword { get; set; } = "admin123";

    [JsonPropertyName("default_student_password")]
    public string DefaultStudentPassword { get; set; } = "12345678";
}

/// <summary>
/// StartMinimized has no initializer, so it is false unless the file sets it.
/// </summary>
public class FeaturesConfig
{
    [JsonPropertyName("start_minimized")]
    public bool StartMinimized { get; set; }

    [JsonPropertyName("auto_launch_browser")]
    public bool AutoLaunchBrowser { get; set; } = true;

    [JsonPropertyName("minimize_to_tray")]
    public bool MinimizeToTray { get; set; } = true;
}

/// <summary>
/// SaveBackendConfig copies these fields by name into the backend file, except CustomCss, which is
/// stored only in the AppData and root copies.
/// </summary>
public class BrandingConfig
{
    /// <summary>
    /// These two bools have no initializer and so default to false, the same value
    /// CreateDefaultConfig gives them.
    /// </summary>
    [JsonPropertyName("show_results_immediately")]
    public bool ShowResultsImmediately { get; set; }

    [JsonPropertyName("login_coverpage_enabled")]
    public bool LoginCoverpageEnabled { get; set; }

    [JsonPropertyName("center_name")]
    public string CenterName { get; set; } = "ZalneVan Examination Center";

    [JsonPropertyName("center_address")]
    public string CenterAddress { get; set; } = "";

    [JsonPropertyName("center_phone")]
    public string CenterPhone { get; set; } = "";

    [JsonPropertyName("center_email")]
    public string CenterEmail { get; set; } = "";

    [JsonPropertyName("logo_path")]
    public string LogoPath { get; set; } = "";

    [JsonPropertyName("favicon_path")]
    public string FaviconPath { get; set; } = "";

    /// <summary>
    /// Colour values are hex strings such as #2196F3 and are stored as text; nothing here parses or
    /// checks them.
    /// </summary>
    [JsonPropertyName("primary_color")]
    public string PrimaryColor { get; set; } = "#2196F3";

    [JsonPropertyName("secondary_color")]
    public string SecondaryColor { get; set; } = "#1A237E";

    [JsonPropertyName("exam_title_prefix")]
    public string ExamTitlePrefix { get; set; } = "";

    [JsonPropertyName("show_center_name_on_exam")]
    public bool ShowCenterNameOnExam { get; set; } = true;

    [JsonPropertyName("show_logo_on_exam")]
    public bool ShowLogoOnExam { get; set; } = true;

    [JsonPropertyName("show_timer_on_exam")]
    public bool ShowTimerOnExam { get; set; } = true;

    [JsonPropertyName("show_question_numbers")]
    public bool ShowQuestionNumbers { get; set; } = true;

    [JsonPropertyName("allow_question_palette")]
    public bool AllowQuestionPalette { get; set; } = true;

    [JsonPropertyName("custom_css")]
    public string CustomCss { get; set; } = "";

    [JsonPropertyName("custom_footer_text")]
    public string CustomFooterText { get; set; } = "Powered by ZalneVan Technologies";

    [JsonPropertyName("exam_instructions")]
    public string ExamInstructions { get; set; } = "Please read each question carefully before answering.";

    [JsonPropertyName("welcome_message")]
    public string WelcomeMessage { get; set; } = "Welcome to the Examination Portal";

    [JsonPropertyName("login_page_title")]
    public string LoginPageTitle { get; set; } = "Student Portal";

    [JsonPropertyName("login_page_subtitle")]
    public string LoginPageSubtitle { get; set; } = "Sign in to access your exams";

    [JsonPropertyName("login_page_footer")]
    public string LoginPageFooter { get; set; } = "This software is powered by ZalneVan Technologies";

    [JsonPropertyName("login_background_color")]
    public string LoginBackgroundColor { get; set; } = "#FFFFFF";

    [JsonPropertyName("login_button_color")]
    public string LoginButtonColor { get; set; } = "#1A237E";

    [JsonPropertyName("login_button_text_color")]
    public string LoginButtonTextColor { get; set; } = "#FFFFFF";

    [JsonPropertyName("login_background_image")]
    public string LoginBackgroundImage { get; set; } = "";

    [JsonPropertyName("login_background_image_position")]
    public string LoginBackgroundImagePosition { get; set; } = "center";

    /// <summary>
    /// The opacity is stored as given, with no range applied by Normalize; 1.0 is used when the key
    /// is missing.
    /// </summary>
    [JsonPropertyName("login_background_opacity")]
    public double LoginBackgroundOpacity { get; set; } = 1.0;

    [JsonPropertyName("login_coverpage_title")]
    public string LoginCoverpageTitle { get; set; } = "";

    [JsonPropertyName("login_coverpage_subtitle")]
    public string LoginCoverpageSubtitle { get; set; } = "";
}

/// <summary>
/// Root object written to both the AppData and the root copy; each section maps to one top-level
/// JSON key.
/// </summary>
public class AppConfig
{
    [JsonPropertyName("database")]
    public DatabaseConfig Database { get; set; } = new DatabaseConfig();

    [JsonPropertyName("server")]
    public ServerConfig Server { get; set; } = new ServerConfig();

    [JsonPropertyName("security")]
    public SecurityConfig Security { get; set; } = new SecurityConfig();

    [JsonPropertyName("features")]
    public FeaturesConfig Features { get; set; } = new FeaturesConfig();

    [JsonPropertyName("branding")]
    public BrandingConfig Branding { get; set; } = new BrandingConfig();
}
