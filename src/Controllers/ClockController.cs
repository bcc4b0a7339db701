/*
 * Fetches clock records and job-summary entries from the REST API and returns them as arrays.
 * Range queries send from and to as Unix milliseconds, while the latest-since query sends an ISO
 * timestamp trimmed to milliseconds. Each request goes through ApiService.Execute, and any
 * response that is not OK is raised as an Exception carrying the response message. The public
 * range methods filter the fetched data in memory by time id and mode after the server returns it.
 */
using RemoteClockingIntegration.Classes.Rest;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace RemoteClockingIntegration.Classes.Controllers
{
    public static class ClockController
    {
        private static async Task<Clock[]> FetchRawClocksInRange(DateTime from, DateTime to)
        {
            // The cast to DateTimeOffset treats a Local or Unspecified DateTime as local time and
            // a Utc one as offset zero, so the same wall-clock value can give different
            // milliseconds depending on its Kind.
            double fromMs = ((DateTimeOffset)from).ToUnixTimeMilliseconds();
            double toMs = ((DateTimeOffset)to).ToUnixTimeMilliseconds();

            var request = new RestSharp.RestRequest("/clock", RestSharp.Method.GET)
            {
                RequestFormat = RestSharp.DataFormat.Json
            };

            request.AddParameter("from", fromMs);
            request.AddParameter("to", toMs);

            var response = await ApiService.Execute<DownloadClockResult>(request);

            if (!response.OK)
            {
                throw new Exception(response.Message);
            }

            return (response.Data.clocks.ToArray());
        }

        private static async Task<JobSummaryEntry[]> FetchJobSummaryEntriesInRange(string systemId, DateTime from, DateTime to)
        {
            double fromMs = ((DateTimeOffset)from).ToUnixTimeMilliseconds();
            double toMs = ((DateTimeOffset)to).ToUnixTimeMilliseconds();

            var request = new RestSharp.RestRequest("/clock/job-summary", RestSharp.Method.GET)
            {
                RequestFormat = RestSharp.DataFormat.Json
            };

            request.AddParameter("systemId", systemId);
            request.AddParameter("from", fromMs);
            request.AddParameter("to", toMs);

            var response = await ApiService.Execute<DownloadJobSummaryResponse>(request);

            if (!response.OK)
            {
                throw new Exception(response.Message);
            }

            return (response.Data.jobs.ToArray());
        }

        public static async Task<Clock[]> DownloadLatestRawClocksSince(DateTime since, string systemId)
        {
            // Round-trip format yields seven fractional digits; keeping the first 23 characters
            // cuts it to yyyy-MM-ddTHH:mm:ss.fff, and the Z is then appended again, giving
            // millisecond precision in UTC.
            string sinceStr = since
                .ToUniversalTime()
                .ToString("o", CultureInfo.InvariantCulture)
                .Substring(0, 23) + "Z";

            var request = new RestSharp.RestRequest("/clock/latest", RestSharp.Method.GET)
            {
                RequestFormat = RestSharp.DataFormat.Json
            };

            // RestSharp encodes the values itself, so the colons in the timestamp travel
            // percent-encoded.
            request.AddParameter("since", sinceStr);
            request.AddParameter("systemId", systemId);

            var response = await ApiService.Execute<DownloadClockResult>(request);

            if (!response.OK)
            {
                throw new Exception(response.Message);
            }

            return (response.Data.clocks.ToArray());
        }

        public static async Task<Clock[]> DownloadRawClocksInRange(DateTime from, DateTime to, string[] timeIds, ClockMode[] recordTypes)
        {
            // Filtering runs on the client after the whole range is downloaded; an empty timeIds
            // or recordTypes array yields an empty result, since no record can match it.
            return (await FetchRawClocksInRange(from, to))
                .Where(c => timeIds.Contains(c.timeId) && recordTypes.Contains(c.mode))
                .ToArray();
        }

        public static async Task<JobSummaryEntry[]> DownloadJobSummaryEntriesInRange(string systemId, DateTime from, DateTime to, string[] timeIds, ClockMode[] recordTypes)
        {
            return (await FetchJobSummaryEntriesInRange(systemId, from, to))
                .Where(c => timeIds.Contains(c.timeId) && recordTypes.Contains(c.mode))
                .ToArray();
        }
    }
}
