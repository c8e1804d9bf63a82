using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KSlInselBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (AppServer.dll, copied beside the tests) as a child
    /// process on a free loopback port, and keeps the lines it prints.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Address;
        readonly List<string> lines = new List<string>();
        Process process;

        public StandIn()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Start();
        }

        /// <summary>Kills the stand-in, which drops every connection, and starts a new one.</summary>
        public void Restart()
        {
            process.Kill();
            process.WaitForExit();
            Start();
        }

        /// <summary>Stops the stand-in for a while, so that it reads no request and sends no reply.</summary>
        public void Pause(TimeSpan time)
        {
            Process.Start("kill", "-STOP " + process.Id).WaitForExit();
            System.Threading.Tasks.Task.Delay(time).ContinueWith(_ => Process.Start("kill", "-CONT " + process.Id));
        }

        void Start()
        {
            lock (lines)
                lines.Clear();
            process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", "AppServer.dll " + Address)
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardOutput = true
                }
            };
            process.OutputDataReceived += (sender, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            if (!Printed("Listening on"))
                throw new InvalidOperationException("The stand-in did not start");
        }

        /// <summary>Whether the stand-in printed a line holding text, waiting up to ten seconds.</summary>
        public bool Printed(string text)
        {
            for (int i = 0; i < 200; i++, Thread.Sleep(50))
                lock (lines)
                    if (lines.Exists(line => line.Contains(text)))
                        return true;
            return false;
        }

        public void Dispose() => process.Kill();
    }
}
