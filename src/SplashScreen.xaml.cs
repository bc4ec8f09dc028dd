using System;
using System.Threading.Tasks;
using System.Windows;

namespace ZalneVan;

public partial class SplashScreen : Window
{
    public SplashScreen()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs once the splash has drawn, and loads the settings off the UI thread so it keeps
    /// drawing; the await returns to the dispatcher before the main window is shown.
    /// </summary>
    private async void Window_ContentRendered(object? sender, EventArgs e)
    {
        try
        {
            var config = await Task.Run(() => new ConfigManager().Load());
            var server = new ServerProcess(config);
            ((App)Application.Current).ShowMainWindow(config, server);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"The launcher could not start:\n{ex.Message}",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            ((App)Application.Current).ShutdownApplication();
        }
    }
}
