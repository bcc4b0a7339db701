/*
 * Builds a comma-separated text import file from downloaded clock records or job summaries, writes
 * it to the data directory and then confirms with a message box. Each record becomes one line from
 * the line builders, which turn mode, time ID, quantity and a millisecond Unix timestamp into
 * fixed text forms. The whole content sits between a leading '\x06' and a trailing '\x15'
 * character. Both entry points write the same file name, so whichever runs last replaces the
 * earlier file.
 */
namespace RemoteClockingIntegration.Classes
{
    using Rest;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;

    public static class AlraVelFormat
    {
        /// <summary>
        /// Null or empty input returns before any file is written or message shown. The
        /// single-clock branch gives the same text as the general one: the start marker before the
        /// first line and the end marker after the last.
        /// </summary>
        public static void CreateRawClocksRemoteClockingInputFile(Clock[] clocks)
        {
            if (clocks == null || clocks.Length == 0)
                return;


            string fileName = Path.Combine(Program.DataDirectory, "RemoteClockingInput.txt");
            // The text grows by string concatenation, one line per clock.
            string Lines = "";

            if (clocks.Length == 1)
            {
                Lines += string.Format("{0}{1}{2}", '\x06', CreateRawClockAlraVelLine(clocks[0], 0), '\x15');
            }
            else
            {
                Lines += string.Format("{0}{1}", '\x06', CreateRawClockAlraVelLine(clocks[0], 0));
                // Only the middle clocks are handled here, so with two clocks this loop does not
                // run; each line's index is the clock's array position.
                for (int i = 1; i < clocks.Length - 1; i++)
                    Lines += CreateRawClockAlraVelLine(clocks[i], i);
                Lines += string.Format("{0}{1}", CreateRawClockAlraVelLine(clocks[clocks.Length - 1], clocks.Length - 1), '\x15');
            }

            // WriteAllText replaces any existing file, and if it throws, the success message is
            // not shown.
            System.IO.File.WriteAllText(fileName, Lines);

            MessageBox.Show("Download completed successfully!\n\nAn import file containing the downloaded clock records has been created in the current data directory.", "Download Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void CreateJobSummaryRemoteClockingInputFile(JobSummaryEntry[] jobs)
        {
            if (jobs == null || jobs.Length == 0)
                return;


            string fileName = Path.Combine(Program.DataDirectory, "RemoteClockingInput.txt");
            string Lines = "";

            for (int i = 0; i < jobs.Length; i++)
            {
                Lines += CreateJobSummaryStartAlraVelLine(jobs[i], i * 2);
                Lines += CreateJobSummaryEndAlraVelLine(jobs[i], (i * 2) + 1);
            }


            System.IO.File.WriteAllText(fileName, string.Format("{0}{1}{2}", '\x06', Lines, '\x15'));

            MessageBox.Show("Download completed successfully!\n\nAn import file containing the downloaded clock records has been created in the current data directory.", "Download Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Fields are index, a constant 0, the two lookups, mode code, time ID, quantity, date,
        /// time and a carriage return; because the return is itself a formatted field, each line
        /// ends with ",\r". A lookup that is null or "0" is written as "0".
        /// </summary>
        public static string CreateRawClockAlraVelLine(Clock clock, int index)
        {
            string lookup1 = "0";
            string lookup2 = "0";
            double quantity = 1;

            if (clock.lookup1 != null && clock.lookup1 != "0")
                lookup1 = clock.lookup1;
            if (clock.lookup2 != null && clock.lookup2 != "0")
                lookup2 = clock.lookup2;
            // A missing, zero or negative quantity is written as 1. "#0.0000" always gives four
            // decimals with a dot, so 2.5 becomes "2.5000".
            if (clock.quantity != null && clock.quantity > 0)
                quantity = (double)clock.quantity;

            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", index, 0, lookup1, lookup2, ToAlraVelMode(clock.mode), ToAlraVelTimeId(clock.timeId), quantity.ToString("#0.0000", CultureInfo.InvariantCulture), ToAlraVelDate(clock.timestamp), ToAlraVelTime(clock.timestamp), '\r');
        }

        /// <summary>
        /// Uses the end timestamp and the job's total units; a totalUnits of 0 or less is written
        /// as "1.0000".
        /// </summary>
        public static string CreateJobSummaryEndAlraVelLine(JobSummaryEntry job, int index)
        {
            string lookup1 = "0";
            string lookup2 = "0";
            double quantity = 1;

            if (job.lookup1 != null && job.lookup1 != "0")
                lookup1 = job.lookup1;
            if (job.lookup2 != null && job.lookup2 != "0")
                lookup2 = job.lookup2;
            if (job.totalUnits > 0)
                quantity = job.totalUnits;

            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", index, 0, lookup1, lookup2, ToAlraVelMode(job.mode), ToAlraVelTimeId(job.timeId), quantity.ToString("#0.0000", CultureInfo.InvariantCulture), ToAlraVelDate(job.endTimestamp), ToAlraVelTime(job.endTimestamp), '\r');
        }

        /// <summary>
        /// The start line always writes mode 9 and quantity "0.0000" with the start timestamp; the
        /// other fields match the end line.
        /// </summary>
        public static string CreateJobSummaryStartAlraVelLine(JobSummaryEntry job, int index)
        {
            string lookup1 = "0";
            string lookup2 = "0";

            if (job.lookup1 != null && job.lookup1 != "0")
                lookup1 = job.lookup1;
            if (job.lookup2 != null && job.lookup2 != "0")
                lookup2 = job.lookup2;

            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", index, 0, lookup1, lookup2, 9, ToAlraVelTimeId(job.timeId), "0.0000", ToAlraVelDate(job.startTimestamp), ToAlraVelTime(job.startTimestamp), '\r');
        }

        /// <summary>
        /// Piecework gives 1, Weighing gives 2 and every other mode gives 3.
        /// </summary>
        public static int ToAlraVelMode(ClockMode mode)
        {
            if (mode == ClockMode.Piecework)
                return 1;
            if (mode == ClockMode.Weighing)
                return 2;
            return 3;
        }
        
        /// <summary>
        /// Reverses the ID two characters at a time, then prefixes "00". For example, "A1B2C3"
        /// becomes "00C3B2A1". An odd length is first padded with a leading "0": "12345"
        /// becomes "00452301".
        /// </summary>
        public static string ToAlraVelTimeId(string timeId)
        {
            // timeId must not be null, since Length is read; an empty ID leaves the loop unrun and
            // returns "00".
            char[] id = (timeId.Length % 2 == 0 ? timeId : "0" + timeId).ToCharArray();
            string normalized = "";

            for (int i = id.Length - 1; i > 0; i -= 2)
                normalized += string.Format("{0}{1}", id[i - 1], id[i]);

            return "00" + normalized;
        }

        public static string ToAlraVelDate(double timestamp)
        {
            // The invariant culture keeps "/" as the date separator.
            return UnixTimestampToDateTime(timestamp).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        public static string ToAlraVelTime(double timestamp)
        {
            // "HH" is the 24-hour clock, so 13:05:09 local time becomes "13.05.09".
            return UnixTimestampToDateTime(timestamp).ToString("HH.mm.ss");
        }

        /// <summary>
        /// The timestamp counts milliseconds from the Unix epoch in UTC, and the result is in the
        /// machine's local time zone; for example 86400000 is exactly one day after the epoch
        /// before conversion.
        /// </summary>
        public static DateTime UnixTimestampToDateTime(double unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }


    }
}
