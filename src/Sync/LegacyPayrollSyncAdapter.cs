/*
 * Copies reference data from a payroll system's ODBC databases to a remote clocking service. Each
 * sync method opens the parameter database dls1param.mdb, reads settings from its Settings table,
 * and then switches the same connection to another database file before reading the data tables.
 * Employee groups and lookups are sent through GroupsController and LookupsController, while
 * active workers are posted directly through Program.RestClient. The constructor reads RCSystemID
 * once into Program.SystemID, so an adapter only exists when that setting can be read.
 */
using System.Data;
using System.Threading.Tasks;
using System.Data.Odbc;
using RemoteClockingIntegration.Classes.Rest;
using System.IO;
using RemoteClockingIntegration.Classes.Controllers;
using System.Collections.Generic;
using System;

namespace RemoteClockingIntegration.Classes.Sync
{
    /// <summary>
    /// Implements ISyncAdapter over payroll database files kept in one data directory; each method
    /// builds its own connection, so calls share no connection state.
    /// </summary>
    public class LegacyPayrollSyncAdapter : ISyncAdapter
    {
        /// <summary>
        /// Folder holding dls1param.mdb, the pay-date databases and dls1pwrk.mdb; paths are built
        /// by plain concatenation or Path.Combine.
        /// </summary>
        private string DataDirectory { get; set; }

        /// <summary>
        /// Construction opens the parameter database, so a missing file, an ODBC failure or a
        /// missing RCSystemID throws here rather than during a later sync.
        /// </summary>
        public LegacyPayrollSyncAdapter(string dataDirectory)
        {
            DataDirectory = dataDirectory;
            InitializeSystemId();
        }

        /// <summary>
        /// Publishes the system id globally through Program.SystemID; GetPayrollSetting returns
        /// null on any read failure, which becomes the exception below.
        /// </summary>
        private void InitializeSystemId()
        {
            using (OdbcConnection conn = new OdbcConnection())
            {
                conn.ConnectionString = Utils.GetConnectionString(DataDirectory + "\\dls1param.mdb");
                conn.Open();
                string systemId = GetPayrollSetting(conn, "RCSystemID");
                if (systemId == null)
                    throw new Exception("Invalid Remote Clocking System ID");
                else
                    Program.SystemID = systemId;
            }
        }

        /// <summary>
        /// Reads worker groups, coin groups and job descriptions from the current pay-date database
        /// and hands all three lists to GroupsController in one call.
        /// </summary>
        public Task SyncEmployeeGroups()
        {
            return Task.Run(async () =>
            {
                using (OdbcConnection connection = new OdbcConnection())
                {
                    connection.ConnectionString = Utils.GetConnectionString(DataDirectory + "\\dls1param.mdb");
                    connection.Open();
                    DataSet groupsDS = new DataSet();
                    List<Group> employeeGroups = new List<Group>();
                    List<Group> timeGroups = new List<Group>();
                    List<Group> jobDescriptions = new List<Group>();

                    // Settings must be read before ChangeDatabase, because the Settings table is
                    // queried on the connection's current database, which is the parameter file at
                    // this point.
                    string paydate = GetPayrollSetting(connection, "PayDate");
                    if (paydate == null) throw new Exception("Invalid current pay date");

                    string systemId = GetPayrollSetting(connection, "RCSystemID");
                    if (systemId == null) throw new Exception("Invalid Remote Clocking System ID");

                    // Takes characters 2-3, 5-6 and 8-9 of PayDate, so a value "ABCD-EF-GH" gives
                    // "DLS1CDEFGH.mdb"; a PayDate shorter than ten characters makes Substring
                    // throw ArgumentOutOfRangeException and fails the task.
                    string filename = "DLS1" + paydate.Substring(2, 2) + paydate.Substring(5, 2) + paydate.Substring(8, 2) + ".mdb";
                    var dbPath = Path.Combine(DataDirectory, filename);
                    // From here every query on this connection reads the pay-date file instead of
                    // the parameter file.
                    connection.ChangeDatabase(dbPath);
                    new OdbcDataAdapter("select WorkGroup, Descr from WorkerGroups", connection).Fill(groupsDS);
                    // An empty table still yields Tables[0] with no rows, so the list stays empty
                    // and is still sent.
                    if (groupsDS.Tables.Count >= 1)
                    {
                        foreach (DataRow row in groupsDS.Tables[0].Rows)
                        {
                            string id = row.Field<string>("WorkGroup");
                            string desc = row.Field<string>("Descr");
                            employeeGroups.Add(new Group { _id = id, name = desc, systemId = systemId });
                        }
                    }
                    groupsDS.Clear();

                    // A fresh DataSet keeps Tables[0] holding only the next query's rows.
                    groupsDS = new DataSet();
                    new OdbcDataAdapter("select CoinGroup, Descr from CoinGroups", connection).Fill(groupsDS);
                    if (groupsDS.Tables.Count >= 1)
                    {
                        foreach (DataRow row in groupsDS.Tables[0].Rows)
                        {
                            string id = row.Field<string>("CoinGroup");
                            string desc = row.Field<string>("Descr");
                            timeGroups.Add(new Group { _id = id, name = desc, systemId = systemId });
                        }
                    }
                    groupsDS.Clear();

                    groupsDS = new DataSet();
                    new OdbcDataAdapter("select JobDescr, Descr from JobDescriptions", connection).Fill(groupsDS);
                    if (groupsDS.Tables.Count >= 1)
                    {
                        foreach (DataRow row in groupsDS.Tables[0].Rows)
                        {
                            string id = row.Field<string>("JobDescr");
                            string desc = row.Field<string>("Descr");
                            jobDescriptions.Add(new Group { _id = id, name = desc, systemId = systemId });
                        }
                    }
                    groupsDS.Clear();

                    // Awaiting inside Task.Run means the returned task completes, or faults, only
                    // after the controller update finishes.
                    await GroupsController.UpdateGroups(employeeGroups.ToArray(), timeGroups.ToArray(), jobDescriptions.ToArray());
                }
            });
        }

        /// <summary>
        /// Returns the Setting_Value of the first matching Settings row on the connection's current
        /// database, or null when the query fails, no row matches or the value is DBNull.
        /// </summary>
        private string GetPayrollSetting(OdbcConnection conn, string settingID)
        {
            try
            {
                DataSet ds = new DataSet();
                OdbcCommand cmd = new OdbcCommand("select Setting_Value from Settings where Setting_ID = ?", conn);
                // ODBC binds "?" markers by position, so the parameter name here has no effect on
                // matching.
                cmd.Parameters.AddWithValue("@settingID", settingID);
                new OdbcDataAdapter(cmd).Fill(ds);
                // With no matching row, Rows[0] throws and the catch turns that into null, the
                // same result as a missing value.
                return ds.Tables[0].Rows[0].Field<string>("Setting_Value");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts every active worker of the current pay date to /employee/sync as comma-joined
        /// strings; it uses the REST client directly instead of a controller.
        /// </summary>
        public Task SyncEmployees()
        {
            return Task.Run(() =>
            {
                using (var conn = new OdbcConnection())
                {
                    conn.ConnectionString = Utils.GetConnectionString(DataDirectory + "\\dls1param.mdb");
                    conn.Open();
                    string paydate = GetPayrollSetting(conn, "PayDate");
                    if (paydate == null) throw new Exception("Invalid current pay date");

                    string systemId = GetPayrollSetting(conn, "RCSystemID");
                    if (systemId == null) throw new Exception("Invalid Remote Clocking System ID");

                    string filename = "DLS1" + paydate.Substring(2, 2) + paydate.Substring(5, 2) + paydate.Substring(8, 2) + ".mdb";
                    var dbPath = Path.Combine(DataDirectory, filename);
                    conn.ChangeDatabase(dbPath);
                    var ds = new DataSet();
                    new OdbcDataAdapter("select Number, FirstName, Surname, Active, Company, WorkGroup, CoinGroup, JobDescr, CoinNr from Workers", conn).Fill(ds);
                    if (ds.Tables.Count >= 1)
                    {
                        // Capacity is the total row count, an upper bound since inactive workers
                        // are skipped.
                        var array = new List<string>(ds.Tables[0].Rows.Count);
                        {
                            foreach (DataRow row in ds.Tables[0].Rows)
                            {
                                // Field<short> needs a non-null Int16 value; a null or differently
                                // typed Number or Company column throws and faults the task.
                                short empNumber = row.Field<short>("Number");
                                string empFirstName = row.Field<string>("FirstName");
                                string empLastName = row.Field<string>("Surname");
                                string active = row.Field<string>("Active");
                                short registerNo = row.Field<short>("Company");
                                string empGroup = row.Field<string>("WorkGroup");
                                string timeGroup = row.Field<string>("CoinGroup");
                                string jobDesc = row.Field<string>("JobDescr");
                                string coinNo = row.Field<string>("CoinNr");
                                // Ten fields in a fixed order with the system id last; for example
                                // number 12, active "+" and company 3 start the string as
                                // "12,<first>,<surname>,+,3,".
                                string payload = string.Format(
                                    "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}",
                                    empNumber, empFirstName, empLastName, active, registerNo, empGroup, timeGroup, jobDesc, coinNo, systemId
                                );
                                // Only workers whose Active value is exactly "+" are sent; every
                                // other value, including null, is dropped after formatting.
                                if (active == "+")
                                    array.Add(payload);
                            }
                        }
                        var req = new RestSharp.RestRequest("/employee/sync", RestSharp.Method.POST);
                        req.RequestFormat = RestSharp.DataFormat.Json;
                        req.AddJsonBody(new EmployeeSyncRequest
                        {
                            employees = array.ToArray()
                        });

                        // Execute runs synchronously on the Task.Run thread, so the task finishes
                        // only when the HTTP call returns.
                        var response = Program.RestClient.Execute(req);
                        if (!response.IsSuccessful)
                        {
                            // A transport error message is preferred over the HTTP status
                            // description when RestSharp reports one.
                            string reason = response.ErrorException != null ? response.ErrorException.Message : response.StatusDescription;
                            throw new Exception("An error occurred while syncing employees: " + reason);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds three lookup lists, each captioned from a Settings entry, and sends them together
        /// to LookupsController.
        /// </summary>
        public Task SyncPieceworkCategories()
        {
            return Task.Run(async () =>
            {
                string systemId = "";
                using (OdbcConnection connection = new OdbcConnection())
                {
                    connection.ConnectionString = Utils.GetConnectionString(DataDirectory + "\\dls1param.mdb");
                    connection.Open();
                    // This value is not null-checked, so each Lookup carries whatever
                    // GetPayrollSetting returned.
                    systemId = GetPayrollSetting(connection, "RCSystemID");

                    OdbcCommand cmd = connection.CreateCommand();
                    List<Lookups> lookups = new List<Lookups>();

                    DataSet lookupsDS = new DataSet();
                    List<Lookup> entries = new List<Lookup>();

                    cmd.CommandText = "select Setting_Value from Settings where Setting_ID = 'Lookup1Caption'";
                    // ExecuteScalar gives null with no row and DBNull for an empty value; both
                    // format to an empty string, which selects the default caption below.
                    string description_lookup1 = string.Format("{0}", cmd.ExecuteScalar());
                    description_lookup1 = description_lookup1.Length == 0 ? "Lookup 1" : description_lookup1;

                    cmd.CommandText = "select Setting_Value from Settings where Setting_ID = 'Lookup2Caption'";
                    string description_lookup2 = string.Format("{0}", cmd.ExecuteScalar());
                    description_lookup2 = description_lookup2.Length == 0 ? "Lookup 2" : description_lookup2;

                    cmd.CommandText = "select Setting_Value from Settings where Setting_ID = 'Lookup3Caption'";
                    string description_lookup3 = string.Format("{0}", cmd.ExecuteScalar());
                    description_lookup3 = description_lookup3.Length == 0 ? "Lookup 3" : description_lookup3;

                    // The captions come from the parameter database, so they must be read before
                    // the connection moves to dls1pwrk.mdb.
                    connection.ChangeDatabase(DataDirectory + "\\dls1pwrk.mdb");
                    lookupsDS = new DataSet();
                    new OdbcDataAdapter("select Code, Descr from Lookup1", connection).Fill(lookupsDS);
                    if (lookupsDS.Tables.Count >= 1)
                    {
                        foreach (DataRow row in lookupsDS.Tables[0].Rows)
                        {
                            string id = row.Field<string>("Code");
                            string desc = row.Field<string>("Descr");
                            entries.Add(new Lookup { _id = id, description = desc, systemId = systemId });
                        }
                    }
                    // ToArray copies the entries now, so clearing the shared list for Lookup2
                    // leaves this group's entries intact.
                    lookups.Add(new Lookups { description = description_lookup1, entries = entries.ToArray() });

                    lookupsDS = new DataSet();
                    // The list is reused across the three lookup tables, so it must be emptied
                    // before each fill.
                    entries.Clear();
                    new OdbcDataAdapter("select Code, Descr from Lookup2", connection).Fill(lookupsDS);
                    if (lookupsDS.Tables.Count >= 1)
                    {
                        foreach (DataRow row in lookupsDS.Tables[0].Rows)
                        {
                            string id = row.Field<string>("Code");
                            string desc = row.Field<string>("Descr");
                            entries.Add(new Lookup { _id = id, description = desc, systemId = systemId });
                        }
                    }
                    lookups.Add(new Lookups { description = description_lookup2, entries = entries.ToArray() });

                    lookupsDS = new DataSet();
                    entries.Clear();
                    new OdbcDataAdapter("select Code, Descr from Lookup3", connection).Fill(lookupsDS);
                    if (lookupsDS.Tables.Count >= 1)
                    {
                        foreach (DataRow row in lookupsDS.Tables[0].Rows)
                        {
                            string id = row.Field<string>("Code");
                            string desc = row.Field<string>("Descr");
                            entries.Add(new Lookup { _id = id, description = desc, systemId = systemId });
                        }
                    }
                    lookups.Add(new Lookups { description = description_lookup3, entries = entries.ToArray() });

                    // The three groups are always sent in Lookup1, Lookup2, Lookup3 order, even
                    // when a table returns no rows.
                    await LookupsController.UpdateLookups(lookups.ToArray());
                }
            });
        }

        /// <summary>
        /// Returns a task that completes without opening a connection or sending anything.
        /// </summary>
        public Task SyncStandardTimes()
        {
            return Task.Run(() =>
            {
            });
        }
    }
}
