/*
 * Runs the stub server and phone programs as child dotnet processes and lets tests drive them line
 * by line. Proc joins a program's stdout and stderr into one buffer under a lock, with stderr
 * lines prefixed by "! ". Send records where the next reply starts, so Expect matches only text
 * that arrived after the last command. Rig picks a free loopback port, starts the server and waits
 * for "listening", and posts admin or user forms over HTTP. Its phones share one temporary data
 * folder that is deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RenteRo.Tests
{
    // A program of the project (the server or the phone) run as its own process; its output is kept for reading.
    public class Proc : IDisposable
    {
        /// <summary>
        /// Bin is the test output folder. Root is five levels above it, and Config is the name of
        /// Bin's parent. For example, tests/RenteRo.Tests/bin/Debug/net10.0 gives Config "Debug"
        /// and a Root one folder above tests.
        /// </summary>
        static readonly string Bin = AppContext.BaseDirectory.TrimEnd('/');
        public static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));
        static readonly string Config = new DirectoryInfo(Bin).Parent.Name;

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// Buffer length when the last command was sent. Expect reads only from this point on.
        /// </summary>
        int mark;

        public Proc(string project, string args)
        {
            // Expects a stub built under stubs/<project>/bin/<Config>/net10.0 in the same
            // configuration as the tests. The program runs with that folder as its working
            // directory.
            var dll = Path.Combine(Root, "stubs", project, "bin", Config, "net10.0", project + ".dll");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8, WorkingDirectory = Path.GetDirectoryName(dll)
            };
            process = Process.Start(info);
            // The handlers run on other threads, so every append takes the same lock that readers
            // take.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine("! " + e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        // Types a command; what Expect reads afterwards starts here.
        public void Send(string command)
        {
            // The mark is taken before the command is written, so a reply that arrives at once is
            // not missed.
            lock (output) mark = output.Length;
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        // Waits until the output since the last command matches; returns that output.
        public string Expect(string pattern, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                string since;
                // Each 100 ms pass rereads everything since the mark. The mark itself does not
                // move, so several Expect calls after one Send all see the same text.
                lock (output) since = output.ToString(mark, output.Length - mark);
                if (Regex.IsMatch(since, pattern)) return since;
                // The pattern is checked before exit, so a program that exited after printing it
                // still passes. Otherwise the test fails with all output dumped.
                if (DateTime.Now > until || process.HasExited) Assert.Fail($"'{pattern}' not seen; output:\n{Output}");
                Thread.Sleep(100);
            }
        }

        public string Do(string command, string pattern, int seconds = 30) { Send(command); return Expect(pattern, seconds); }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, and any error here is ignored.
            try { if (!process.HasExited) process.Kill(true); } catch { }
            process.Dispose();
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a port. The listener is stopped before the number is
        /// returned, so the server can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    // The office server on a free loopback port, and a phone with a fresh data folder pointed at it.
    public class Rig : IDisposable
    {
        public readonly Proc Server;
        public readonly string Address;
        /// <summary>
        /// A new folder per rig. Every phone this rig starts sees the same saved state.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "renteroapp-" + Guid.NewGuid().ToString("N"));
        public Proc Phone;

        public Rig()
        {
            var port = Proc.FreePort();
            Address = $"http://127.0.0.1:{port}";
            Server = new Proc("Server", $"--port {port}");
            // The constructor blocks for up to 30 seconds until the server prints "listening".
            Server.Expect("listening", 30);
        }

        static readonly HttpClient Http = new HttpClient();

        // Posts a form to the server: an admin path that changes what the office holds, or a request as a signed-up user.
        public string Post(string path, Dictionary<string, string> form, string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Address + path) { Content = new FormUrlEncodedContent(form) };
            if (token != null) request.Headers.Add("x-user-token", token);
            // Sends synchronously and returns the body whatever the status code.
            return Http.Send(request).Content.ReadAsStringAsync().Result;
        }

        public string Admin(string what, params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            // Pairs are read as key then value. An odd last item is dropped, and a repeated key
            // keeps its last value.
            for (int i = 0; i + 1 < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return Post("/admin/" + what, form);
        }

        public Proc StartPhone(string args = "")
        {
            // A rig has one phone at a time: starting a new one ends the old process but keeps the
            // data folder, so a restart sees saved state.
            Phone?.Dispose();
            Phone = new Proc("Phone", $"--server {Address} --data \"{Data}\" {args}");
            return Phone;
        }

        public void Dispose()
        {
            Phone?.Dispose();
            Server.Dispose();
            // The folder is deleted after both processes end, and any error is ignored.
            try { Directory.Delete(Data, true); } catch { }
        }
    }
}
