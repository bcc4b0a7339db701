/*
 * Reads comma-separated export files from a data directory and passes their contents to the remote
 * service through the controller for each kind of record. SyncManager holds one
 * ExportFileSyncAdapter, created by Initialize, and Sync runs the five steps one after another,
 * each awaited before the next begins. Every step reads a fixed file name, and a missing file
 * skips that step without sending anything. In the line-based files, lines with the wrong field
 * count or an unknown type are dropped.
 */
using RemoteClockingIntegration.Classes.Rest;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RemoteClockingIntegration.Classes.Sync
{
    public class SyncManager
    {
        ExportFileSyncAdapter Adapter { get; set; }

        public SyncManager()
        {
            // With the adapter still null, calling Sync before Initialize throws a
            // NullReferenceException on the first step.
            this.Adapter = null;
        }

        public void Initialize(String dataDirectory, String systemId)
        {
            this.Adapter = new ExportFileSyncAdapter(dataDirectory, systemId);
        }
        /// <summary>
        /// An exception in one step stops every step after it; steps that already finished are not
        /// undone.
        /// </summary>
        public async Task Sync()
        {
            await Adapter.SyncPayrollSystemInfo();
            await Adapter.SyncEmployees();
            await Adapter.SyncEmployeeGroups();
            await Adapter.SyncPieceworkCategories();
            await Adapter.SyncStandardTimes();
        }
    }

    public class ExportFileSyncAdapter
    {
        string SystemID { get; set; }
        string DataDirectory { get; set; }

        public ExportFileSyncAdapter(String dataDirectory, String systemId)
        {
            this.DataDirectory = dataDirectory;
            this.SystemID = systemId;
        }

        public async Task SyncEmployeeGroups()
        {
            System.Console.WriteLine("Syncing groups");
            // A missing file returns before any update is sent, so no group data goes out for this
            // run.
            String filePath = Path.Combine(DataDirectory, IMPORT_FILE_GROUPS);

            if (!File.Exists(filePath))
            {
                return;
            }

            List<Group> empGroups = new List<Group>();
            List<Group> timeGroups = new List<Group>();
            List<Group> jobDescriptions = new List<Group>();

            // A byte order mark at the start of the file, if present, overrides Encoding.Default.
            using (StreamReader file = new StreamReader(filePath, System.Text.Encoding.Default, true))
            {
                while (file.EndOfStream == false)
                {
                    var line = file.ReadLine();
                    // Split does no quoting, so a comma inside a name shifts the later fields;
                    // "EmployeeGroup,S1,G1,Sales" gives systemId S1, _id G1 and name Sales.
                    string[] fields = line.Split(',');

                    if (fields.Length >= 4)
                    {
                        var type = fields[0];

                        // Lines whose first field matches no case are skipped, and fields after
                        // the fourth are ignored.
                        switch (type)
                        {
                            case "EmployeeGroup":
                                empGroups.Add(new Group { systemId = fields[1], _id = fields[2], name = fields[3] });
                                break;
                            case "TimeGroup":
                                timeGroups.Add(new Group { systemId = fields[1], _id = fields[2], name = fields[3] });
                                break;
                            case "JobDescription":
                                jobDescriptions.Add(new Group { systemId = fields[1], _id = fields[2], name = fields[3] });
                                break;
                        }
                    }
                }
            }

            // All three arrays are sent in one call, even when some or all are empty.
            await Controllers.GroupsController.UpdateGroups(SystemID, empGroups.ToArray(), timeGroups.ToArray(), jobDescriptions.ToArray());
        }

        public async Task SyncEmployees()
        {
            System.Console.WriteLine("Syncing employees");
            String filePath = Path.Combine(DataDirectory, IMPORT_FILE_EMPLOYEES);

            if (!File.Exists(filePath))
            {
                return;
            }

            List<Rest.Employee> employees = new List<Rest.Employee>();

            using (StreamReader file = new StreamReader(filePath, System.Text.Encoding.Default, true))
            {
                while (file.EndOfStream == false)
                {
                    var line = file.ReadLine();
                    string[] fields = line.Split(',');

                    // Field 5 is never read, and every employee from the file is sent with
                    // isActive set to true.
                    if (fields.Length >= 10)
                    {
                        employees.Add(new Rest.Employee { 
                            systemId = fields[0],
                            number = fields[1],
                            firstName = fields[2],
                            lastName = fields[3],
                            isActive = true,
                            timeId = fields[4],
                            companyId = fields[6],
                            jobDescriptionId = fields[7],
                            employeeGroupId = fields[8],
                            timeGroupId = fields[9]
                        });
                    }
                }
            }

            await Controllers.EmployeeController.Sync(employees.ToArray(), SystemID);
        }

        public async Task SyncPieceworkCategories()
        {
            System.Console.WriteLine("Syncing lookups");
            String filePath = Path.Combine(DataDirectory, IMPORT_FILE_PIECEWORK);

            if (!File.Exists(filePath))
            {
                return;
            }

            String lookup1_desc = "";
            List<Lookup> lookup1 = new List<Lookup>();
            String lookup2_desc = "";
            List<Lookup> lookup2 = new List<Lookup>();
            String lookup3_desc = "";
            List<Lookup> lookup3 = new List<Lookup>();

            using (StreamReader file = new StreamReader(filePath, System.Text.Encoding.Default, true))
            {
                while (file.EndOfStream == false)
                {
                    var line = file.ReadLine();
                    string[] fields = line.Split(',');

                    // Only three fields are checked; an Entry line without a fourth field gets an
                    // empty description.
                    if (fields.Length >= 3)
                    {
                        var type = fields[0];

                        switch (type)
                        {
                            case "Lookup1Description":
                                // A later description line of the same kind replaces an earlier
                                // one, and a missing one leaves that description empty.
                                lookup1_desc = fields[2];
                                break;
                            case "Lookup2Description":
                                lookup2_desc = fields[2];
                                break;
                            case "Lookup3Description":
                                lookup3_desc = fields[2];
                                break;
                            case "Lookup1Entry":
                                lookup1.Add(new Lookup { systemId = fields[1], _id = fields[2], description = fields.Length > 3 ? fields[3] : "" });
                                break;
                            case "Lookup2Entry":
                                lookup2.Add(new Lookup { systemId = fields[1], _id = fields[2], description = fields.Length > 3 ? fields[3] : "" });
                                break;
                            case "Lookup3Entry":
                                lookup3.Add(new Lookup { systemId = fields[1], _id = fields[2], description = fields.Length > 3 ? fields[3] : "" });
                                break;
                        }
                    }
                }
            }

            // Three Lookups are always sent, in the order 1, 2, 3, even when a list has no
            // entries.
            await Controllers.LookupsController.UpdateLookups(SystemID, new Lookups[] { 
                new Lookups { description = lookup1_desc, entries = lookup1.ToArray() }, 
                new Lookups { description = lookup2_desc, entries = lookup2.ToArray() }, 
                new Lookups { description = lookup3_desc, entries = lookup3.ToArray() } });

        }

        public async Task SyncStandardTimes()
        {
            System.Console.WriteLine("Syncing standard times");
            String filePath = Path.Combine(DataDirectory, IMPORT_FILE_STANDARD_TIMES);

            if (!File.Exists(filePath))
            {
                return;
            }

            List<string> lines = new List<string>();

            using (StreamReader file = new StreamReader(filePath, System.Text.Encoding.Default, true))
            {
                while (file.EndOfStream == false)
                {
                    var line = file.ReadLine();
                    string[] fields = line.Split(',');

                    // Only lines with exactly 48 fields are kept; the first field is dropped and
                    // the other 47 are rejoined with commas, so "K,a,b,…" becomes "a,b,…".
                    if (fields.Length == 48)
                    {
                        lines.Add(String.Join(",", fields.Skip(1)));
                    }
                }
            }

            await Controllers.StandardTimesController.UpdateStandardTimes(SystemID, lines.ToArray());

        }

        public async Task SyncPayrollSystemInfo()
        {
            System.Console.WriteLine("Syncing payroll system info");
            String filePath = Path.Combine(DataDirectory, IMPORT_FILE_SYSTEM_INFO);

            if (!File.Exists(filePath))
            {
                return;
            }

            // The whole file text is sent untrimmed, so a trailing line break becomes part of the
            // name.
            string payrollSystemName = File.ReadAllText(filePath);

            await Controllers.PayrollSystemController.UpdatePayrollSystemName(SystemID, payrollSystemName);
        }

        /// <summary>
        /// Each name is combined with the DataDirectory given to the constructor.
        /// </summary>
        static readonly String IMPORT_FILE_EMPLOYEES = "RemoteClockingEmployees.dat";
        static readonly String IMPORT_FILE_GROUPS = "RemoteClockingGroups.dat";
        static readonly String IMPORT_FILE_PIECEWORK = "RemoteClockingPieceworkLookups.dat";
        static readonly String IMPORT_FILE_STANDARD_TIMES = "RemoteClockingStandardTimes.dat";
        static readonly String IMPORT_FILE_SYSTEM_INFO = "RemoteClockingSystemInfo.dat";
    }
}
