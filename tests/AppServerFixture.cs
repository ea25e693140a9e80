using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Runs the stand-in application server with mono on a free loopback port and keeps the lines it writes.
public sealed class AppServerFixture : IDisposable {
    public const string Service = "KSoUbifi";
    public readonly string Address = "127.0.0.1:" + FreePort();
    readonly List<string> lines = new List<string>();
    Process server;

    public AppServerFixture() {
        Start();
    }

    public static int FreePort() {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // Starts the server on Address, forgetting the lines of any earlier run.
    public void Start() {
        lock (lines) lines.Clear();
        server = new Process { StartInfo = new ProcessStartInfo("mono") { RedirectStandardOutput = true } };
        server.StartInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AppServer", "AppServer.exe"));
        server.StartInfo.ArgumentList.Add(Address);
        server.StartInfo.ArgumentList.Add(Service);
        server.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        server.Start();
        server.BeginOutputReadLine();
        if (WaitLine("AppServer open") == null) throw new InvalidOperationException("The stand-in server did not start");
    }

    // Stops the server where it is, so that calls wait for an answer that does not come.
    public void Pause() {
        Process.Start("kill", "-STOP " + server.Id).WaitForExit();
    }

    public void Kill() {
        server.Kill();
        server.WaitForExit();
    }

    // The last line written that starts with text, waited for up to ten seconds; null if none came.
    public string WaitLine(string text) {
        for (int i = 0; i < 100; i++, Thread.Sleep(100)) {
            lock (lines) {
                string line = lines.LastOrDefault(l => l.StartsWith(text));
                if (line != null) return line;
            }
        }
        return null;
    }

    public void Dispose() {
        Kill();
    }
}
