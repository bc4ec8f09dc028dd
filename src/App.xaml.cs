using System;
using System.Windows;
using System.Windows.Threading;

namespace ZalneVan;

public partial class App : Application
{
    /// <summary>
    /// Cleared as soon as ShowMainWindow takes ownership, so ShutdownApplication only closes a
    /// splash the main window has not already replaced.
    /// </summary>
    private SplashScreen? _splashScreen;
    private MainWindow? _mainWindow;
    /// <summary>
    /// Set once by ShutdownApplication and never reset; it stops re-entry from the Closed handler
    /// and blocks any later ShowMainWindow call.
    /// </summary>
    private bool _isShuttingDown = false;
    
    private void Application_Startup(object sender, StartupEventArgs e)
    {
        // Global exception handler to prevent silent crashes
        DispatcherUnhandledException += (s, args) =>
        {
            MessageBox.Show(
                $"An unexpected error occurred:\n{args.Exception.Message}",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            // Marking the exception handled keeps the dispatcher running, so the app continues
            // after the message box instead of terminating.
            args.Handled = true;
        };
        
        // This handler only reports the error; it cannot prevent the process from ending after a
        // non-UI thread exception.
        AppDomain.CurrentDomain.UnhandledException += (s, args) =>
        {
            // ExceptionObject is not guaranteed to be an Exception, so the message falls back to a
            // fixed text.
            var ex = args.ExceptionObject as Exception;
            MessageBox.Show(
                $"A critical error occurred:\n{ex?.Message ?? "Unknown error"}",
                "Critical Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        };
        
        _splashScreen = new SplashScreen();
        _splashScreen.Show();
    }
    
    /// <summary>
    /// Show the main window after initialization is complete
    /// </summary>
    public void ShowMainWindow(AppConfig config, ServerProcess server)
    {
        // Once shutdown has begun, no window is created or shown, so a late initialization
        // callback cannot revive the app.
        if (_isShuttingDown) return;
        
        try
        {
            // Create main window if it doesn't exist
            if (_mainWindow == null)
            {
                // Created only on the first call; later calls reuse the same window and only show
                // and activate it again.
                _mainWindow = new MainWindow(config, server);
                
                // Handle window closing - use Closed event
                _mainWindow.Closed += (s, e) =>
                {
                    // Shutdown() closes every window, which raises Closed again; the flag keeps
                    // that from calling ShutdownApplication twice.
                    if (!_isShuttingDown)
                    {
                        ShutdownApplication();
                    }
                };
            }
            
            // Show and activate the main window
            _mainWindow.Show();
            _mainWindow.Activate();
            _mainWindow.Focus();
            
            // Close splash screen asynchronously on the dispatcher
            if (_splashScreen != null)
            {
                // The field is cleared before the deferred close, so ShutdownApplication will not
                // try to close the same splash a second time.
                var splash = _splashScreen;
                _splashScreen = null;
                // Deferring the close until after the main window is shown means the app never has
                // zero open windows in between.
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        // A splash that has already closed or never loaded is skipped rather than
                        // closed twice.
                        if (splash != null && splash.IsLoaded)
                        {
                            splash.Close();
                        }
                    }
                    catch
                    {
                        // Ignore errors when closing splash
                    }
                });
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"Error showing main window:\n{ex.Message}",
                "Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            // A failure while building the main window ends the app, because the splash would
            // otherwise remain the only window.
            ShutdownApplication();
        }
    }

    /// <summary>
    /// Safely shutdown the application
    /// </summary>
    public void ShutdownApplication()
    {
        // Repeated calls return immediately, whether they come from the Closed handler, the error
        // path, or callers.
        if (_isShuttingDown)
        {
            return;
        }
        
        _isShuttingDown = true;
        
        try
        {
            // Close splash if still running
            if (_splashScreen != null)
            {
                try
                {
                    _splashScreen.Close();
                }
                catch
                {
                    // Ignore errors when closing splash
                }
                _splashScreen = null;
            }

            // Shutdown the application - this will properly close all windows
            Shutdown();
        }
        catch
        {
            // If shutdown fails, force exit
            Environment.Exit(0);
        }
    }
}
