/*
 * Builds the single import file in the program's data directory from either raw clock records or
 * job summary entries. Both public entry points turn their input into private line items and sort
 * them by converted time id, then timestamp, then mode. They then hand the items to one writer,
 * which numbers them from 1, wraps them in framing characters, overwrites the file and shows a
 * confirmation box. The helpers at the end turn modes, quantities, time ids and millisecond
 * timestamps into the fixed text forms each line carries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using RemoteClockingIntegration.Classes.Rest;
using RemoteClockingIntegration.Classes;
using System.Windows.Forms;

namespace RemoteClockingIntegration.Classes
{
    static public class RemoteClockingInputFileUtils
    {
        public static void CreateRawClocksRemoteClockingInputFile(IEnumerable<Clock> clocks)
        {
            // An empty sequence writes no file and shows no message, so any earlier import file is
            // left as it was.
            if (clocks.Count() == 0) return;

            // Ties on time id and timestamp are broken by mode number; items equal on all three
            // keys keep their input order because OrderBy is stable.
            CreateRemoteClockingInputFile(  clocks
                                            .Select(clock => AlraVelLineItem.FromRawClock(clock))
                                            .OrderBy(i => i.TimeID)
                                            .ThenBy(i => i.Timestamp)
                                            .ThenBy(i => i.Mode));
        }

        public static void CreateJobSummaryRemoteClockingInputFile(JobSummaryEntry[] jobs)
        {
            // Null and empty arrays both return without writing a file.
            if (jobs == null || jobs.Length == 0) return;

            List<AlraVelLineItem> items = new List<AlraVelLineItem>();

            List<string> timeIds = jobs.Select(j => j.timeId).Distinct().ToList();
            timeIds.Sort();

            foreach (var timeId in timeIds)
            {
                var jobsForEmp = jobs.Where(j => j.timeId == timeId).OrderBy(j => j.startTimestamp).ToArray();
                List<AlraVelLineItem> itemsForEmp = new List<AlraVelLineItem>();

                // Each job adds exactly two items, start then end, so job i's start sits at index
                // 2i and its end at 2i+1 in itemsForEmp.
                for (int i = 0; i < jobsForEmp.Length; i++)
                {
                    // A start time might be the same as the previous end time
                    // (e.g. a zero-length entry that just records task switches).
                    // We want a single IN/OUT pair to cover this.

                    var start = AlraVelLineItem.FromJobStartEntry(jobsForEmp[i]);

                    // (i * 2) - 1 is the previous job's end item; for example with i = 2 it reads
                    // index 3, the end of job 1, and a matching millisecond timestamp turns this
                    // start into mode 9 instead of 3.
                    if (i > 0 && itemsForEmp[((i * 2) - 1)].Timestamp == start.Timestamp)
                    {
                        // Both branches overwrite the lookups and quantity set by
                        // FromJobStartEntry, so start lines always carry "0", "0" and "0.0000" and
                        // differ only in mode.
                        start.Mode = 9;
                        start.Lookup1 = "0";
                        start.Lookup2 = "0";
                        start.Quantity = "0.0000";
                    }
                    else
                    {
                        start.Mode = 3;
                        start.Lookup1 = "0";
                        start.Lookup2 = "0";
                        start.Quantity = "0.0000";
                    }

                    itemsForEmp.Add(start);

                    var end = AlraVelLineItem.FromJobEndEntry(jobsForEmp[i]);
                    itemsForEmp.Add(end);
                }

                items.AddRange(itemsForEmp);

            }

            // A mode 9 start sorts after an end with the same time id and timestamp, because end
            // modes come from ToAlraVelMode and are 1 to 3.
            CreateRemoteClockingInputFile(  items.OrderBy(i => i.TimeID)
                                            .ThenBy(i => i.Timestamp)
                                            .ThenBy(i => i.Mode)
                                        );
        }

        private static void CreateRemoteClockingInputFile(IEnumerable<AlraVelLineItem> items)
        {
            if (items.Count() == 0) return;

            string inputFilePath = Path.Combine(Program.DataDirectory, "RemoteClockingInput.txt");
                
            // The content is the character 6, every item's ToString joined with no separator, then
            // the character 21; each item supplies its own terminator, so no line breaks are added
            // here.
            File.WriteAllText(
                inputFilePath,
                $"{(char)6}{String.Join("", items.Select((item, index) => item.WithIndex(index)))}{(char)21}"
            );

            // The box is modal and is reached only after the write returned, since a failing write
            // throws first.
            System.Windows.Forms.MessageBox.Show(
                "Download completed successfully!\n\n" +
                "An import file containing the downloaded clock records has been created in the current data directory.",
                "Download Complete",
                 MessageBoxButtons.OK,
                 MessageBoxIcon.Information);
        }

        /// <summary>
        /// One mutable line of the file; Timestamp keeps raw milliseconds for sorting while Date
        /// and Time hold the formatted local values.
        /// </summary>
        private struct AlraVelLineItem
        {
            public int Index { get; set; }
            public int DeviceNumber { get; set; }
            public string Lookup1 { get; set; }
            public string Lookup2 { get; set; }
            public int Mode { get; set; }
            public string TimeID { get; set; }
            public string Quantity { get; set; }
            public string Date { get; set; }
            public string Time { get; set; }
            public long Timestamp { get; set; }

            /// <summary>
            /// The struct is a copy, so this sets Index on that copy and returns it; the writer's
            /// 0-based Select position becomes a 1-based Index.
            /// </summary>
            public AlraVelLineItem WithIndex(int index)
            {
                Index = index + 1;
                return this;
            }

            public override string ToString()
            {
                // Nine fields, a trailing comma, then the character 0x0D with no line feed; Index
                // 1, mode 3, time id "00563412" and quantity "1.0000" begin as
                // "1,0,0,0,3,00563412,1.0000,".
                return $"{Index},{DeviceNumber},{Lookup1},{Lookup2},{Mode},{TimeID},{Quantity},{Date},{Time},{(char)0x0D}";
            }

            public static AlraVelLineItem FromRawClock(Clock clock)
            {
                string lookup1 = "0";
                string lookup2 = "0";
                double quantity = 1;
                
                // A null lookup and the text "0" both become "0"; anything else, even an empty
                // string, is copied.
                if (clock.lookup1 != null && clock.lookup1 != "0")
                {
                    lookup1 = clock.lookup1;
                }
                if (clock.lookup2 != null && clock.lookup2 != "0")
                {
                    lookup2 = clock.lookup2;
                }

                // A missing, zero or negative quantity is written as "1.0000".
                if (clock.quantity != null && clock.quantity > 0)
                {
                    quantity = (double)clock.quantity;
                }

                // Timestamp is cast to long, dropping any fraction of a millisecond, while Date
                // and Time are formatted from the uncast value.
                return new AlraVelLineItem
                {
                    Index = 0,
                    DeviceNumber = 0,
                    Lookup1 = lookup1,
                    Lookup2 = lookup2,
                    Mode = ToAlraVelMode(clock.mode),
                    TimeID = ToAlraVelTimeId(clock.timeId),
                    Quantity = ToAlraVelQuantity(quantity),
                    Date = ToAlraVelDate(clock.timestamp),
                    Time = ToAlraVelTime(clock.timestamp),
                    Timestamp = (long)clock.timestamp
                };
            }

            /// <summary>
            /// On the job summary path the mode, lookups and quantity set here are overwritten, so
            /// only time id, date, time and Timestamp come from this method.
            /// </summary>
            public static AlraVelLineItem FromJobStartEntry(JobSummaryEntry job)
            {
                string lookup1 = "0";
                string lookup2 = "0";

                if (job.lookup1 != null && job.lookup1 != "0")
                {
                    lookup1 = job.lookup1;
                }
                if (job.lookup2 != null && job.lookup2 != "0")
                {
                    lookup2 = job.lookup2;
                }

                return new AlraVelLineItem
                {
                    Index = 0,
                    DeviceNumber = 0,
                    Lookup1 = lookup1,
                    Lookup2 = lookup2,
                    Mode = ToAlraVelMode(job.mode),
                    TimeID = ToAlraVelTimeId(job.timeId),
                    Quantity = ToAlraVelQuantity(0),
                    Date = ToAlraVelDate(job.startTimestamp),
                    Time = ToAlraVelTime(job.startTimestamp),
                    Timestamp = job.startTimestamp
                };
            }

            public static AlraVelLineItem FromJobEndEntry(JobSummaryEntry job)
            {
                string lookup1 = "0";
                string lookup2 = "0";
                double quantity = 1;

                if (job.lookup1 != null && job.lookup1 != "0")
                {
                    lookup1 = job.lookup1;
                }
                if (job.lookup2 != null && job.lookup2 != "0")
                {
                    lookup2 = job.lookup2;
                }

                // Units of zero or less give a quantity of 1; totalUnits 12.5 gives "12.5000".
                if (job.totalUnits > 0)
                {
                    quantity = job.totalUnits;
                }

                return new AlraVelLineItem
                {
                    Index = 0,
                    DeviceNumber = 0,
                    Lookup1 = lookup1,
                    Lookup2 = lookup2,
                    Mode = ToAlraVelMode(job.mode),
                    TimeID = ToAlraVelTimeId(job.timeId),
                    Quantity = ToAlraVelQuantity(quantity),
                    Date = ToAlraVelDate(job.endTimestamp),
                    Time = ToAlraVelTime(job.endTimestamp),
                    Timestamp = job.endTimestamp
                };
            }
        }

        /// <summary>
        /// Piecework maps to 1, Weighing to 2, and JobCosting and every other value to 3.
        /// </summary>
        public static int ToAlraVelMode(ClockMode mode)
        {
            if (mode == ClockMode.Piecework) return 1;
            else if (mode == ClockMode.Weighing) return 2;
            else if (mode == ClockMode.JobCosting) return 3;
            else return 3;
        }

        public static string ToAlraVelQuantity(double quantity)
        {
            // Always four decimals, with at least one integer digit, for example 2.5 becomes
            // "2.5000". The decimal separator is always a dot.
            return quantity.ToString("#0.0000", CultureInfo.InvariantCulture);
        }

        public static string ToAlraVelTimeId(string timeId)
        {
            // Time ids are written with their character pairs in reverse order
            char[] chars = (timeId.Length % 2 == 0 ? timeId : "0" + timeId).ToCharArray();
            // An empty id gives "00"; a null id throws on the Length call above.
            string reversedTimeId = "";
            // Pairs are taken from the end of the string. An odd length is first padded with a
            // leading "0". For example "123456" becomes "00563412" and "12345" becomes "00452301".
            for (int i = chars.Length - 1; i > 0; i -= 2)
            {
                reversedTimeId += $"{chars[i - 1]}{chars[i]}";
            }

            return "00" + reversedTimeId;
        }

        public static string ToAlraVelDate(double timestamp)
        {
            // The invariant culture keeps the "/" in the format a slash; 86400000 gives
            // "1970/01/02" on a machine set to UTC.
            return UnixTimestampToDateTime(timestamp).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        public static string ToAlraVelTime(double timestamp)
        {
            // No culture is passed, but "HH" is 24-hour and the dots are literal, so 13:05:09
            // local time becomes "13.05.09".
            return UnixTimestampToDateTime(timestamp).ToString("HH.mm.ss");
        }


        // Helper Date/Time Functions
        public static DateTime UnixTimestampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is milliseconds past epoch
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // ToLocalTime uses this machine's time zone, so the same timestamp can give a
            // different date and time on machines in different zones.
            dateTime = dateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }
    }
}
