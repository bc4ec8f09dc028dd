using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ZalneVan;

/// <summary>
/// The launcher's handle on the Node.js exam backend; it holds no WPF type, so the tests can run it
/// on any platform.
/// </summary>
public class ServerProcess
{
    private readonly AppConfig _config;
    private Process? _process;

    public ServerProcess(AppConfig config)
    {
        _config = config;
    }

    /// <summary>
    /// Raised when the node process ends, whether stopped or by itself, so the window can follow it.
    /// </summary>
    public event EventHandler? Exited;

    public bool IsRunning => _process is { HasExited: false };

    public string Url => $"http://localhost:{_config.Server.Port}";

    /// <summary>
    /// Waits for the port to listen, a few seconds at most, so the caller can open the portal
    /// straight away.
    /// </summary>
    public void Start()
    {
        var port = _config.Server.Port;
        if (NetUtils.IsPortInUse(port))
        {
            throw new InvalidOperationException($"Port {port} is already in use. Close the program that holds it or choose another port.");
        }

        var script = Path.Combine(Paths.RootFolder, "server.js");
        if (!File.Exists(script))
        {
            throw new FileNotFoundException($"The exam server was not found: {script}", script);
        }

        // Load writes the backend config.json only on a first run, so a setting changed since
        // then reaches the server only through this Save.
        new ConfigManager().Save(_config);

        var process = new Process
        {
            StartInfo = new ProcessStartInfo("node", "server.js")
            {
                WorkingDirectory = Paths.RootFolder,
                UseShellExecute = false,
                CreateNoWindow = true
            },
            EnableRaisingEvents = true
        };
        process.Exited += (s, e) => Exited?.Invoke(this, EventArgs.Empty);
        process.Start();
        _process = process;

        // A few seconds at most; a server that is slower than that is left running.
        for (var i = 0; i < 50 && !NetUtils.IsPortInUse(port); i++)
        {
            if (process.HasExited)
            {
                throw new InvalidOperationException($"The exam server stopped with exit code {process.ExitCode} before it was ready.");
            }
            Thread.Sleep(100);
        }
    }

    public void Stop()
    {
        if (!IsRunning) return;
        _process!.Kill(entireProcessTree: true);
        _process.WaitForExit();
    }
}
