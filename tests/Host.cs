using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

// Every test starts the program on the one address that its App.config names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HardWareSocketHost.Tests
{
    /// <summary>
    /// The built program started as a child process, as its users start it, with a page connected to it.
    /// </summary>
    public class Host : IDisposable
    {
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net10.0/"));
        readonly Process process;
        readonly WebSocket page;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly BlockingCollection<string> replies = new BlockingCollection<string>();

        /// <summary>
        /// Starts the program and connects the page once its server listens.
        /// </summary>
        public Host()
        {
            process = Process.Start(new ProcessStartInfo("dotnet", "HardWareSocketHost.dll") { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true });
            process.OutputDataReceived += (s, e) => lines.Add(e.Data ?? "");
            process.BeginOutputReadLine();
            string url = Setting("WebSocketUrl");
            for (int i = 0; i < 100 && page?.ReadyState != WebSocketState.Open; i++)
            {
                Thread.Sleep(200);
                page = new WebSocket(url);
                page.OnMessage += (s, e) => replies.Add(e.Data);
                page.Connect();
            }
            // websocket-sharp on .NET drops a connection whose first message comes before the host has opened it.
            Line("Connection Open");
        }

        /// <summary>
        /// A setting of the program's own App.config.
        /// </summary>
        public static string Setting(string key)
        {
            return XDocument.Load(Folder + "HardWareSocketHost.dll.config").Descendants("add").First(e => (string)e.Attribute("key") == key).Attribute("value").Value;
        }

        /// <summary>
        /// Sends a message as the page and returns the next reply, or null when none comes within the seconds given.
        /// </summary>
        public JToken Send(string json, int seconds = 10)
        {
            if (json != null)
            {
                page.Send(json);
            }
            return replies.TryTake(out string reply, seconds * 1000) ? JToken.Parse(reply) : null;
        }

        /// <summary>
        /// Types a console command and returns the first line printed after it that starts with the text given, if one is.
        /// </summary>
        public string Type(string command, string start = null)
        {
            process.StandardInput.WriteLine(command);
            return start == null ? null : Line(start);
        }

        string Line(string start)
        {
            string line;
            while (lines.TryTake(out line, 10000) && !line.StartsWith(start))
            {
            }
            return line;
        }

        /// <summary>
        /// Closes the page.
        /// </summary>
        public void Close()
        {
            page.Close();
        }

        /// <summary>
        /// Ends the program.
        /// </summary>
        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
