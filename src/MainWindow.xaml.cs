using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace ZalneVan;

public partial class MainWindow : Window
{
    private readonly AppConfig _config;
    private readonly ServerProcess _server;
    /// <summary>
    /// Shown only while the window is minimized to the tray, so a hidden window can be brought back.
    /// </summary>
    private readonly NotifyIcon _trayIcon;

    public MainWindow(AppConfig config, ServerProcess server)
    {
        InitializeComponent();
        _config = config;
        _server = server;
        DataContext = config;

        _trayIcon = new NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = config.Branding.CenterName
        };
        _trayIcon.DoubleClick += (s, e) =>
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        };

        // The server may stop by itself; its Exited event comes on another thread.
        _server.Exited += (s, e) => Dispatcher.BeginInvoke(UpdateState);

        if (config.Features.StartMinimized)
        {
            WindowState = WindowState.Minimized;
        }
        UpdateState();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // A window that starts minimized raises no StateChanged, so the tray is set up here too.
        Window_StateChanged(sender, e);
        if (_config.Server.AutoStart)
        {
            StartServer();
        }
    }

    private void Window_StateChanged(object? sender, EventArgs e)
    {
        var toTray = _config.Features.MinimizeToTray && WindowState == WindowState.Minimized;
        _trayIcon.Visible = toTray;
        if (toTray)
        {
            Hide();
        }
    }

    private void Window_Closed(object? sender, EventArgs e)
    {
        _server.Stop();
        _trayIcon.Dispose();
    }

    private void StartButton_Click(object sender, RoutedEventArgs e) => StartServer();

    private void StopButton_Click(object sender, RoutedEventArgs e)
    {
        _server.Stop();
        UpdateState();
    }

    private void OpenButton_Click(object sender, RoutedEventArgs e) => OpenBrowser();

    /// <summary>
    /// Start waits for the port off the UI thread, so the window keeps drawing meanwhile.
    /// </summary>
    private async void StartServer()
    {
        StartButton.IsEnabled = false;
        try
        {
            await Task.Run(_server.Start);
            if (_config.Features.AutoLaunchBrowser)
            {
                OpenBrowser();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"The server could not start:\n{ex.Message}",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        UpdateState();
    }

    private void OpenBrowser()
    {
        Process.Start(new ProcessStartInfo(_server.Url) { UseShellExecute = true });
    }

    private void UpdateState()
    {
        var running = _server.IsRunning;
        StatusText.Text = running ? $"Server running at {_server.Url}" : "Server stopped";
        StartButton.IsEnabled = !running;
        StopButton.IsEnabled = running;
        OpenButton.IsEnabled = running;
    }
}
