/*
 * Declares the data shapes exchanged with the remote service: account details, groups, lookups,
 * standard time lines, the payroll system name, downloaded clocks and job summaries, and plain ok
 * and error replies. The types hold data only, and Group.DisplayName is the one computed member.
 * ExportFileSyncAdapter fills Group, Lookup and Lookups from its import files.
 */
using System.Collections.Generic;

namespace RemoteClockingIntegration.Classes.Rest
{
    class ErrorResponse
    {
        public string errorCode { get; set; }
        public string message { get; set; }
    }

    public class Account
    {
        public string _id { get; set; }
        public string _rev { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public HolderInfo holder { get; set; }
        public List<Company> companies { get; set; }
        public List<Group> employeeGroups { get; set; }
        public List<Group> timeGroups { get; set; }
        public List<Group> jobDescriptions { get; set; }
    }

    public class HolderInfo
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string contactNo { get; set; }
        public string emailAddr { get; set; }
    }

    public class Company
    {
        public string _id { get; set; }
        public string name { get; set; }
    }

    public class Group
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string systemId { get; set; }

        /// <summary>
        /// Read-only and computed on each call; _id "E1" with name "Sales" gives "E1 - Sales", and
        /// a null part joins as an empty string.
        /// </summary>
        public string DisplayName { get { return _id + " - " + name; } }

        /// <summary>
        /// Deletion marks are plain strings, not parsed dates.
        /// </summary>
        public string deletedAt { get; set; }
        public string deletedBy { get; set; }
    }

    public class GroupsUpdateRequest
    {
        /// <summary>
        /// The same three group kinds appear as arrays here but as lists in Account and
        /// GroupsFetchResponse.
        /// </summary>
        public Group[] employeeGroups { get; set; }
        public Group[] timeGroups { get; set; }
        public Group[] jobDescriptions { get; set; }
    }

    public class GroupsUpdateResponse
    {
        public bool ok { get; set; }
    }

        class GroupsFetchResponse
        {
        public List<Group> employeeGroups { get; set; }
        public List<Group> timeGroups { get; set; }
        public List<Group> jobDescriptions { get; set; }
        }

    public class Lookup
    {
        public string _id { get; set; }
        public string description { get; set; }
        public string systemId { get; set; }

        public string deletedAt { get; set; }
        public string deletedBy { get; set; }
    }

    /// <summary>
    /// A struct, so each array element holds its own description and its own reference to the
    /// entries array.
    /// </summary>
    public struct Lookups
    {
        public string description { get; set; }
        public Lookup[] entries { get; set; }
    }

    public class LookupsUpdateRequest
    {
        /// <summary>
        /// SyncPieceworkCategories always fills this with three elements, for lookups 1, 2 and 3 in
        /// that order.
        /// </summary>
        public Lookups[] lookups { get; set; }
    }

    public struct LookupsUpdateResponse
    {
        public bool ok { get; set; }
    }

    public class UpdateStandardTimesRequest
    {
        /// <summary>
        /// Each element is one comma-joined record; SyncStandardTimes builds them with the first
        /// field of the file line removed.
        /// </summary>
        public string[] lines { get; set; }
    }

    public struct UpdateStandardTimesResponse
    {
        public bool ok { get; set; }
    }

    public class UpdatePayrollSystemNameRequest
    {
        public string name { get; set; }
    }

    public struct UpdatePayrollSystemNameResponse
    {
        public bool ok { get; set; }
    }


    class DownloadClockResult
    {
        public List<Clock> clocks { get; set; }
    }

    public class DownloadJobSummaryResponse
    {
        public List<JobSummaryEntry> jobs { get; set; }
    }

    public class Coordinates
    {
        /// <summary>
        /// Coordinates keep any fractional part from the service.
        /// </summary>
        public double latitude { get; set; }
        public double longitude { get; set; }
        public double altitude { get; set; }
    }
}
