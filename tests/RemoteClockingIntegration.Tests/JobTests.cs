/*
 * End-to-end tests that run the program in-process against the stub service: sync must upload the
 * data directory's .dat files, and each download command must write RemoteClockingInput.txt. Clock
 * and Job build store records in the shape the stub reads, At places timestamps around a fixed
 * local 08:00, and Line with AssertInputFile build the exact expected file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace RemoteClockingIntegration.Tests
{
    public class JobTests
    {
        // The commands take local date-times; 2024-05-01T08:00 here, and minutes from it.
        static readonly long Eight = new DateTimeOffset(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Local)).ToUnixTimeMilliseconds();

        static long At(int minutes)
        {
            // Minutes are widened to long before scaling, so At(30) is Eight plus 1,800,000 ms and
            // At(-60) lands at 07:00.
            return Eight + minutes * 60000L;
        }

        /// <summary>
        /// Null optional fields still go into the store as nulls, which download-latest writes as
        /// lookup 0 and quantity 1.0000.
        /// </summary>
        internal static object Clock(string systemId, string timeId, string mode, long timestamp, string lookup1 = null, string lookup2 = null, double? quantity = null)
        {
            return new { systemId, timeId, mode, lookup1, lookup2, quantity, timestamp };
        }

        static object Job(string timeId, string mode, long startTimestamp, long endTimestamp, double totalUnits, string lookup1 = null, string lookup2 = null)
        {
            return new { systemId = "SYS1", timeId, mode, startTimestamp, endTimestamp, totalUnits, lookup1, lookup2 };
        }

        /// <summary>One line of the import file, its date and time in local time.</summary>
        static string Line(int index, string lookup1, string lookup2, int mode, string timeId, string quantity, long timestamp)
        {
            // Converting to local time first keeps the expected date and time right in any machine
            // time zone.
            DateTime local = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
            // Invariant formatting gives slash-separated dates and dot-separated times whatever
            // the current culture; each line ends in a comma and a carriage return, with no line
            // feed.
            return FormattableString.Invariant($"{index},0,{lookup1},{lookup2},{mode},{timeId},{quantity},{local:yyyy/MM/dd},{local:HH.mm.ss},\r");
        }

        static void AssertInputFile(string dataDirectory, params string[] lines)
        {
            // Lines are joined with nothing between them, as each already ends in its carriage
            // return, and the whole text is wrapped in the characters 6 and 21.
            string expected = (char)6 + string.Join("", lines) + (char)21;
            Assert.Equal(expected, File.ReadAllText(Path.Combine(dataDirectory, "RemoteClockingInput.txt")));
        }

        [Fact]
        public void SyncUploadsTheExportFiles()
        {
            string data = Harness.NewDataDirectory();
            File.WriteAllText(Path.Combine(data, "RemoteClockingSystemInfo.dat"), "Acme Payroll");
            // As the uploaded rows show, the columns run system, number, first name, last name,
            // time id, a column that is not uploaded, company, job description, employee group and
            // time group; the x still yields +, and the three-field row is not uploaded.
            File.WriteAllLines(Path.Combine(data, "RemoteClockingEmployees.dat"), new[] {
                "SYS1,100,Ann,Lee,123456,x,C1,J1,G1,T1",
                "SYS1,101,Bob,Ray,654321,x,C2,J2,G2,T2",
                "SYS1,102,Short" });
            // The two-field TimeGroup row is not uploaded, and each group type keeps its file
            // order, so G1 comes before G2.
            File.WriteAllLines(Path.Combine(data, "RemoteClockingGroups.dat"), new[] {
                "EmployeeGroup,SYS1,G1,Office",
                "TimeGroup,SYS1,T1,Day",
                "EmployeeGroup,SYS1,G2,Field",
                "JobDescription,SYS1,J1,Picker",
                "TimeGroup,SYS1" });
            // Interleaved lines still land in their own lookup; the entry with no description
            // uploads an empty one, and the bare Lookup2Entry line is not uploaded.
            File.WriteAllLines(Path.Combine(data, "RemoteClockingPieceworkLookups.dat"), new[] {
                "Lookup1Description,SYS1,Block",
                "Lookup2Description,SYS1,Row",
                "Lookup3Description,SYS1,Crop",
                "Lookup1Entry,SYS1,A1,Block A",
                "Lookup3Entry,SYS1,C1,Apples",
                "Lookup1Entry,SYS1,A2,Block B",
                "Lookup2Entry,SYS1,B1",
                "Lookup2Entry" });
            // Values 1 to 47; the Replace alters only the last one, since no other value contains
            // 47.
            string times = string.Join(",", Enumerable.Range(1, 47));
            // Only the comma-joined values are uploaded, without the name column, and the
            // two-value Short row is dropped.
            File.WriteAllLines(Path.Combine(data, "RemoteClockingStandardTimes.dat"), new[] {
                "Picking," + times, "Packing," + times.Replace("47", "99"), "Short,1,2" });
            using var service = new Service(new { clocks = new object[0], jobs = new object[0] });

            Assert.Equal(0, Harness.Run("sync", data, "SYS1").Code);

            var system = service.System("SYS1");
            Assert.Equal("Acme Payroll", system["name"]);
            Assert.Equal(new[] { "100,Ann,Lee,+,C1,G1,T1,J1,123456,SYS1", "101,Bob,Ray,+,C2,G2,T2,J2,654321,SYS1" },
                Harness.Rows(system["employees"], "number", "firstName", "lastName", "active", "companyId",
                    "employeeGroupId", "timeGroupId", "jobDescriptionId", "timeId", "systemId"));
            Assert.Equal(new[] { "G1,Office,SYS1", "G2,Field,SYS1" }, Harness.Rows(system["employeeGroups"], "_id", "name", "systemId"));
            Assert.Equal(new[] { "T1,Day,SYS1" }, Harness.Rows(system["timeGroups"], "_id", "name", "systemId"));
            Assert.Equal(new[] { "J1,Picker,SYS1" }, Harness.Rows(system["jobDescriptions"], "_id", "name", "systemId"));
            var lookups = ((IEnumerable)system["lookups"]).Cast<Dictionary<string, object>>().ToArray();
            Assert.Equal(new[] { "Block", "Row", "Crop" }, lookups.Select(l => l["description"]));
            Assert.Equal(new[] { "A1,Block A", "A2,Block B" }, Harness.Rows(lookups[0]["entries"], "_id", "description"));
            Assert.Equal(new[] { "B1," }, Harness.Rows(lookups[1]["entries"], "_id", "description"));
            Assert.Equal(new[] { "C1,Apples" }, Harness.Rows(lookups[2]["entries"], "_id", "description"));
            Assert.Equal(new[] { times, times.Replace("47", "99") }, ((IEnumerable)system["standardTimes"]).Cast<string>());
        }

        [Fact]
        public void DownloadLatestWritesThatSystemsNewClocks()
        {
            string data = Harness.NewDataDirectory();
            using var service = new Service(new
            {
                clocks = new[] {
                    Clock("SYS1", "123456", "JobCosting", At(10), lookup1: "0", lookup2: "B2"),
                    Clock("SYS1", "654321", "Weighing", At(30), quantity: 3),
                    Clock("SYS1", "123456", "Piecework", At(10), lookup1: "A1", quantity: 12.5),
                    Clock("SYS1", "123456", "Weighing", At(5), quantity: 0),
                    Clock("SYS1", "123456", "Piecework", At(-10), quantity: 2),
                    Clock("SYS2", "111111", "Piecework", At(20), quantity: 2),
                    Clock("SYS1", "12345", "Piecework", At(20)),
                }
            });

            var result = Harness.Run("download-latest", data, "SYS1", "2024-05-01T08:00");

            Assert.Equal(0, result.Code);
            // The program shows one message box, which Harness closes and records by its title.
            Assert.Equal(new[] { "Download Complete" }, result.Boxes);
            // Only SYS1 clocks from 08:00 on remain. Ids are written as eight digits with their
            // digit pairs reversed: 654321 becomes 00214365, and 12345, padded to 012345, becomes
            // 00452301. Piecework, Weighing and JobCosting become modes 1, 2 and 3, null lookups
            // become 0, and quantities get four decimals, with 0 and null written as 1.0000. Lines
            // follow the written id, then the time.
            AssertInputFile(data,
                Line(1, "0", "0", 2, "00214365", "3.0000", At(30)),
                Line(2, "0", "0", 1, "00452301", "1.0000", At(20)),
                Line(3, "0", "0", 2, "00563412", "1.0000", At(5)),
                Line(4, "A1", "0", 1, "00563412", "12.5000", At(10)),
                Line(5, "0", "B2", 3, "00563412", "1.0000", At(10)));
        }

        [Fact]
        public void DownloadClocksKeepsTheAskedTimeIdsAndModesInRange()
        {
            string data = Harness.NewDataDirectory();
            using var service = new Service(new
            {
                clocks = new[] {
                    Clock("SYS1", "123456", "Piecework", At(-60)),
                    Clock("SYS1", "123456", "JobCosting", At(-30)),
                    Clock("SYS2", "111111", "Piecework", At(-30)),
                    Clock("SYS1", "654321", "Weighing", At(0)),
                    Clock("SYS1", "123456", "Piecework", At(120)),
                }
            });

            // This command takes no system id: the SYS2 clock drops out only because 111111 is not
            // among the asked ids, and the JobCosting clock because its mode is not asked.
            var result = Harness.Run("download-clocks", data, "2024-05-01T06:00", "2024-05-01T09:00", "123456,654321", "Piecework,Weighing");

            Assert.Equal(0, result.Code);
            // 06:00 to 09:00 is At(-120) to At(60), so the At(120) clock is left out; 654321's
            // line comes first although it is later, since lines follow the written id before the
            // time.
            AssertInputFile(data,
                Line(1, "0", "0", 2, "00214365", "1.0000", At(0)),
                Line(2, "0", "0", 1, "00563412", "1.0000", At(-60)));
        }

        [Fact]
        public void DownloadJobsWritesAStartAndEndPerJob()
        {
            string data = Harness.NewDataDirectory();
            using var service = new Service(new
            {
                jobs = new[] {
                    Job("123456", "Piecework", At(0), At(90), 0, "A2", "B1"),
                    Job("654321", "JobCosting", At(-60), At(60), 2.5),
                    Job("123456", "JobCosting", At(-120), At(0), 4, "A1"),
                }
            });

            // A culture with a decimal comma and dots between the date's parts still writes the
            // file's own format.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            (int Code, string Error, List<string> Boxes) result;
            try
            {
                // Arguments are system, from, to, time ids and modes; the range covers the whole
                // day.
                result = Harness.Run("download-jobs", data, "SYS1", "2024-05-01T00:00", "2024-05-02T00:00", "123456,654321", "Piecework,JobCosting");
            }
            finally
            {
                // Restored in finally, so later tests run in the original culture even if Run
                // throws.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(0, result.Code);
            AssertInputFile(data,
                Line(1, "0", "0", 3, "00214365", "0.0000", At(-60)),
                Line(2, "0", "0", 3, "00214365", "2.5000", At(60)),
                Line(3, "0", "0", 3, "00563412", "0.0000", At(-120)),
                Line(4, "A1", "0", 3, "00563412", "4.0000", At(0)),
                Line(5, "0", "0", 9, "00563412", "0.0000", At(0)),
                Line(6, "A2", "B1", 1, "00563412", "1.0000", At(90)));
        }
    }
}
