/*
 * Runs the real Node.js backend through ServerProcess on a free loopback port. The tests check
 * that Start serves the settings it saved and Stop frees the port, and that Start refuses a held
 * port or a missing server.js without leaving a process running.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace ZalneVan.Tests;

public class ServerProcessTests : SettingsFiles
{
    private static AppConfig LocalConfig()
    {
        // Binding to port 0 lets the OS pick a free port, which is released at once so the server
        // can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return new AppConfig { Server = new ServerConfig { Host = "127.0.0.1", Port = port } };
    }

    [Fact]
    public async Task StartServesTheSavedSettingsAndStopFreesThePort()
    {
        var config = LocalConfig();
        config.Branding.LoginPageTitle = "Mock Examination Login";
        var server = new ServerProcess(config);

        // Start returns once the port listens, so the page can be fetched straight away; finding
        // the title set above proves Start's Save reached the backend config.
        server.Start();
        try
        {
            using var client = new HttpClient();
            var page = await client.GetStringAsync($"http://127.0.0.1:{config.Server.Port}/");
            Assert.Contains("Mock Examination Login", page);
        }
        finally
        {
            server.Stop();
        }

        Assert.False(server.IsRunning);
        // Stop kills the whole process tree and waits for it to exit.
        Assert.False(NetUtils.IsPortInUse(config.Server.Port));
    }

    [Fact]
    public void StartRefusesAPortInUseOrAMissingServer()
    {
        var config = LocalConfig();
        var server = new ServerProcess(config);
        // Holding the port makes Start throw before node is launched, with the port number in the
        // message.
        var holder = new TcpListener(IPAddress.Loopback, config.Server.Port);
        holder.Start();
        try
        {
            var error = Assert.ThrowsAny<Exception>(server.Start);
            Assert.Contains(config.Server.Port.ToString(), error.Message);
            Assert.False(server.IsRunning);
        }
        finally
        {
            holder.Stop();
        }

        var script = Path.Combine(Paths.RootFolder, "server.js");
        // Moving server.js aside triggers the missing-script check; the finally block moves it
        // back for the other tests.
        File.Move(script, script + ".away");
        try
        {
            var error = Assert.ThrowsAny<Exception>(server.Start);
            Assert.Contains("server.js", error.Message);
            Assert.False(server.IsRunning);
        }
        finally
        {
            File.Move(script + ".away", script);
        }
    }
}
