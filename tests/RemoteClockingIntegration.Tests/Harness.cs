using RemoteClockingIntegration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

// Every test uses the one port of App.config's ApiUrl.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteClockingIntegration.Tests
{
    /// <summary>
    /// stubs/remote-clocking-service.py on App.config's port, with a fresh temporary store.
    /// </summary>
    sealed class Service : IDisposable
    {
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        readonly string storePath = Path.GetTempFileName();
        readonly Process process;

        public Service(object store, string token = null)
        {
            File.WriteAllText(storePath, Json.Serialize(store));
            int port = new Uri(ConfigurationManager.AppSettings["ApiUrl"]).Port;
            string stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/remote-clocking-service.py"));
            process = Process.Start(new ProcessStartInfo("python3",
                $"\"{stub}\" --port {port} --token {token ?? ConfigurationManager.AppSettings["SessionToken"]} --store \"{storePath}\"")
            { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception("The stand-in did not start");
        }

        /// <summary>What the stand-in received for one system.</summary>
        public Dictionary<string, object> System(string systemId)
        {
            var store = (Dictionary<string, object>)Json.DeserializeObject(File.ReadAllText(storePath));
            return (Dictionary<string, object>)((Dictionary<string, object>)store["systems"])[systemId];
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(storePath);
        }
    }

    static class Harness
    {
        // Under Mono, System.Web, which RestSharp loads to encode some query values, swaps in a
        // web configuration system that lacks this App.config's settings. Each run puts the
        // first one back after it, as the next run's new process would have it.
        static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly object AppConfigSystem = ConfigSystem?.GetValue(null);

        public static string NewDataDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// Runs Program.Main in-process. The writer's message box really shows; a timer on this
        /// thread closes it, and its title is kept.
        /// </summary>
        public static (int Code, string Error, List<string> Boxes) Run(params string[] args)
        {
            var error = new StringWriter();
            var boxes = new List<string>();
            using var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    boxes.Add(form.Text);
                    form.Close();
                }
            };
            // Started before stderr is taken, so what Mono's X11 start-up prints stays out of it.
            timer.Start();
            TextWriter oldError = Console.Error;
            Console.SetError(error);
            try
            {
                return (Program.Main(args), error.ToString(), boxes);
            }
            finally
            {
                Console.SetError(oldError);
                ConfigSystem?.SetValue(null, AppConfigSystem);
            }
        }

        /// <summary>The named fields of each row of a stored list, comma-joined.</summary>
        public static string[] Rows(object list, params string[] keys)
        {
            return ((IEnumerable)list).Cast<Dictionary<string, object>>()
                .Select(row => string.Join(",", keys.Select(k => row[k]))).ToArray();
        }
    }
}
