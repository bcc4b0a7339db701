/*
 * Command-line entry point: Main builds the shared RestClient from the ApiUrl setting with a
 * session-token authenticator, loads the token from configuration, then blocks on Run. Run checks
 * the command and its exact argument count, records the data directory and hands off to
 * SyncManager or to a ClockController download, whose records are written as the input file. A bad
 * command line prints usage and returns 2, any exception prints its message to stderr and returns
 * 1, and success returns 0.
 */
using RemoteClockingIntegration.Classes;
using RemoteClockingIntegration.Classes.Controllers;
using RemoteClockingIntegration.Classes.Rest;
using RemoteClockingIntegration.Classes.Sync;
using RestSharp;
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace RemoteClockingIntegration
{
    public static class Program
    {
        /// <summary>
        /// Static state that Main and Run set before any command runs, for other classes to read.
        /// </summary>
        public static RestClient RestClient { get; set; }
        public static SessionManager SessionManager { get; set; } = new SessionManager();
        public static string DataDirectory { get; set; }

        const string Usage = "usage: RemoteClockingIntegration.exe sync <dataDirectory> <systemId>"
            + " | download-latest <dataDirectory> <systemId> <since>"
            + " | download-clocks <dataDirectory> <from> <to> <timeIds> <modes>"
            + " | download-jobs <dataDirectory> <systemId> <from> <to> <timeIds> <modes>";

        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                RestClient = new RestClient(ConfigurationManager.AppSettings["ApiUrl"])
                {
                    Authenticator = new SessionTokenAuthenticator()
                };
                // A missing setting gives an empty token rather than null.
                SessionManager.ActiveSessionToken = ConfigurationManager.AppSettings["SessionToken"] ?? "";

                // GetResult rethrows the task's own exception instead of an AggregateException, so
                // the catch below prints the real message.
                return Run(args).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        static async Task<int> Run(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            // Counts include the command word: download-clocks, at index 2, needs 6 arguments, the
            // command followed by directory, from, to, time ids and modes. An unknown command
            // gives index -1 and so the usage.
            int[] argCounts = { 3, 4, 6, 7 };
            int known = Array.IndexOf(new[] { "sync", "download-latest", "download-clocks", "download-jobs" }, command);
            if (known < 0 || args.Length != argCounts[known])
            {
                Console.WriteLine(Usage);
                return 2;
            }

            DataDirectory = args[1];

            switch (command)
            {
                case "sync":
                    var syncManager = new SyncManager();
                    syncManager.Initialize(args[1], args[2]);
                    await syncManager.Sync();
                    break;
                case "download-latest":
                    // The since date is args[3] and the system id is args[2], passed to the call
                    // in the opposite order.
                    var latest = await ClockController.DownloadLatestRawClocksSince(ParseDate(args[3]), args[2]);
                    Console.WriteLine("{0} clock records downloaded", latest.Length);
                    RemoteClockingInputFileUtils.CreateRawClocksRemoteClockingInputFile(latest);
                    break;
                case "download-clocks":
                    var clocks = await ClockController.DownloadRawClocksInRange(ParseDate(args[2]), ParseDate(args[3]), args[4].Split(','), ParseModes(args[5]));
                    Console.WriteLine("{0} clock records downloaded", clocks.Length);
                    RemoteClockingInputFileUtils.CreateRawClocksRemoteClockingInputFile(clocks);
                    break;
                case "download-jobs":
                    var jobs = await ClockController.DownloadJobSummaryEntriesInRange(args[2], ParseDate(args[3]), ParseDate(args[4]), args[5].Split(','), ParseModes(args[6]));
                    Console.WriteLine("{0} job summaries downloaded", jobs.Length);
                    RemoteClockingInputFileUtils.CreateJobSummaryRemoteClockingInputFile(jobs);
                    break;
            }
            return 0;
        }

        static DateTime ParseDate(string value)
        {
            // Invariant culture keeps input like 2024-05-01T08:00 parsing the same under any
            // current culture; bad input throws and ends in exit code 1.
            return DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        static ClockMode[] ParseModes(string value)
        {
            // Each comma-separated name must match a ClockMode member case-sensitively; an unknown
            // one throws.
            return value.Split(',').Select(m => (ClockMode)Enum.Parse(typeof(ClockMode), m)).ToArray();
        }
    }
}
