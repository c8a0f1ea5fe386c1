/*
 * Reads and writes the software version stored in the SystemInformation table of the gen3 database
 * on the local machine's SQLEXPRESS instance. Each method builds its connection string from the
 * host name and opens a fresh connection for a single statement. Both swallow every exception, so
 * a failure shows up only as an empty result or a missing log line.
 */
using System;
using System.Data.SqlClient;
using System.Net;

namespace TalviTo.Updater.Core
{
    public class SqlHelper
    {
        private const string requestVersion = @"SELECT SoftwareVersion FROM SystemInformation";
        /// <summary>
        /// Has no WHERE clause, so it sets the version on every row of the table.
        /// </summary>
        private const string updateVersion = @"UPDATE SystemInformation SET SoftwareVersion = @version";

        /// <summary>
        /// If several rows come back, the last row read wins. No rows, a result with more than one
        /// column, or any failure leaves the empty string.
        /// </summary>
        public static string GetSwVersion()
        {
            string ret = string.Empty;
            string localServer = Dns.GetHostName();
            string connString = string.Format(
                "Data Source={0}\\SQLEXPRESS;user id={1};password={2};database={3};",
                localServer,
                "sa",
                "<DB_PASSWORD>",
                "gen3");

            try
            {
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();
                    SqlCommand GetVersionCommand = new SqlCommand(requestVersion, conn);
                    SqlDataReader reader = GetVersionCommand.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            if (reader.FieldCount == 1)
                            {
                                ret = reader.GetValue(0).ToString();
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return ret;
        }

        public static void SetSwVersion(string newVersion)
        {
            string localServer = Dns.GetHostName();
            string connString = string.Format(
                "Data Source={0}\\SQLEXPRESS;user id={1};password={2};database={3};",
                localServer,
                "sa",
                "<DB_PASSWORD>",
                "gen3");

            try
            {
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();
                    SqlCommand UpdateVersionCommand = new SqlCommand(updateVersion, conn);
                    // A null version is stored as an empty string instead of NULL.
                    UpdateVersionCommand.Parameters.AddWithValue("@version", newVersion ?? string.Empty);
                    int recordsUpdated = UpdateVersionCommand.ExecuteNonQuery();
                    // Because the UPDATE has no filter, zero affected rows means the table had no
                    // rows, and this is logged as not updated.
                    if (recordsUpdated == 0)
                    {
                        CommonHelper.Logger.LogMessage("Software Version not updated", true);
                    }
                    else
                    {
                        CommonHelper.Logger.LogMessage(string.Format("Software Version updated to {0}", newVersion), true);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
