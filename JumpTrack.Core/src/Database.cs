/*
 * Runs all SQL for the integration over one process-wide SqlConnection, opened from the settings
 * in Configs. Each query method first calls VerifyConnection, which reopens a closed or broken
 * connection through InitConnection, then runs its text or stored procedure on that connection.
 * ProcCommand builds typed parameters on a caller-owned SqlCommand, which ExecuteProc or
 * GetProcDataSet then binds to the shared connection. Failures go to the Windows event log and to
 * the database log through Log, which itself calls ExecuteProc; synchronized static methods lock
 * on the type, and that lock is reentrant, so the nested call from the same thread does not block.
 */
using System;
using System.IO;
using System.Reflection;
using Crypto.Crypto;

namespace JumpTrack.Core
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    /// Provides access to the database
    /// </summary>
    public static class Database
    {

        /// <summary>
        /// One shared connection for the whole process; every query helper below reuses it, so
        /// callers on different threads share the same connection. The methods that use it are
        /// synchronized, so one thread at a time opens, replaces or runs a command on it.
        /// </summary>
        private static SqlConnection sqlcn = new SqlConnection();
        /// <summary>
        /// Decrypts the SQL password read from Configs.
        /// </summary>
        private static SimpleAES crypto = new SimpleAES();
        private static string connectionString;
        private static string applicationPath;

        /// <summary>
        /// Replaces the shared connection with a new one and opens it, with a 240-second connect
        /// timeout and multiple active result sets enabled. On failure it writes to the event log
        /// and returns false, leaving the new unopened connection in Closed state, so the next
        /// VerifyConnection call tries again.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool InitConnection()
        {
            bool success = false;
            
            
            connectionString = "user id=" + Configs.SQLUser + ";" +
                                "password=" + crypto.DecryptString(Configs.SQLPwd) + ";" +
                                "server=" + Configs.SQLServer + ";" +
                               "database=" + Configs.SQLCompany + ";" +
                               "Connection Timeout=240;" +
                               "MultipleActiveResultSets=True";

            try
            {
                sqlcn = new SqlConnection(connectionString);
                sqlcn.Open();
                success = true;
            }
            catch (Exception Ex)
            {
                Utils.LogEvent("Unable to connect to the eautomate database. Please verify the database credentials." + Environment.NewLine + Environment.NewLine + Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                success = false;
            }

            //Get the current directory
            applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            return success;
        }

        //Close the Connection at the End of Processing
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void CloseConnection()
        {
            if (sqlcn.State != ConnectionState.Closed)
            {
                sqlcn.Close();
            }
        }

        //Verify Connection is Open - Open if Closed
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void VerifyConnection()
        {
            // A Broken connection is closed first, so that it is opened again like a Closed one.
            if (sqlcn.State == ConnectionState.Broken)
            {
                sqlcn.Close();
            }
            // Closed covers a connection never opened and the broken one just closed;
            // InitConnection builds a fresh connection rather than reopening this one.
            if (sqlcn.State == ConnectionState.Closed)
            {
                InitConnection();
            }
        }

        //call statement and return records effected. (i.e. UPDATE, INSERT, DELETE)
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static int ExecuteScript(string sQuery)
        {
            // A failure is logged and thrown again, so callers cannot take it for a statement that
            // affected no rows.
            try
            {
                VerifyConnection();

                // Runs on the shared connection and returns the count of rows the statement
                // changed, or -1 for statements that report no count.
                SqlCommand cmd = new SqlCommand(sQuery, sqlcn);
                return cmd.ExecuteNonQuery();
            }
            catch (SqlException Ex)
            {
                // A SQL error is recorded as Info in the database log, while other failures also
                // go to the event log as Error.
                Log.Info("Connection", "Connection.cs", "ExecuteScript(" + sQuery + ")", Ex.Message, 0);
                throw;
            }
            catch (Exception Ex)
            {
                Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                Log.Error("Connection", "Connection.cs", "ExecuteScript(" + sQuery + ")", Ex.Message, 0);
                throw;
            }
        }

        //Execute store procedure
        public static void ExecuteProc(string ProcName)
        {
            // A new command with no parameters, for procedures that take none.
            SqlCommand cmd = new SqlCommand();

            ExecuteProc(ProcName, cmd);
        }

        //Execute procedure
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void ExecuteProc(string ProcName, SqlCommand cmd)
        {
            // The caller's parameters stay on cmd; only the connection, text and command type are
            // set here.
            VerifyConnection();
            cmd.Connection = sqlcn;
            cmd.CommandText = ProcName;
            cmd.CommandType = CommandType.StoredProcedure;

            try
            {
                // Errors are logged and swallowed, so the caller gets no exception and cannot tell
                // from this call whether the procedure ran.
                cmd.ExecuteNonQuery();
            }
            catch (SqlException Ex)
            {
                Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                Log.Error("Info", "Connection.cs", "ExecuteProc (" + ProcName + ")", Ex.Message, 0);
            }
            catch (Exception Ex)
            {
                Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                Log.Error("Info", "Connection.cs", "ExecuteProc (" + ProcName + ")", Ex.Message, 0);
            }
        }

        //Build parameters for a stored procedure command
        public static class ProcCommand
        {
            /// <summary>
            /// Adds an Int32 parameter carrying oVal in the given direction.
            /// </summary>
            public static void AddParam(string sName, int oVal, ParameterDirection dir, SqlCommand cmd)
            {
                SqlParameter PRM = new SqlParameter(sName, oVal);
                PRM.Direction = dir;
                PRM.DbType = DbType.Int32;
                cmd.Parameters.Add(PRM);
            }

            /// <summary>
            /// Adds an Int32 parameter with no value, for output parameters that GetOutParamValue
            /// reads after the procedure runs.
            /// </summary>
            public static void AddParam(string sName, ParameterDirection dir, SqlCommand cmd)
            {
                SqlParameter PRM = new SqlParameter(sName, SqlDbType.Int);
                PRM.Direction = dir;
                PRM.DbType = DbType.Int32;
                cmd.Parameters.Add(PRM);
            }

            /// <summary>
            /// Cuts oVal to size characters before sending it as NVarChar, so a long value is
            /// shortened rather than rejected: with size 5, "abcdefgh" becomes "abcde". A size of
            /// zero or less, such as -1 for NVARCHAR(MAX), or a null value skips the cut.
            /// </summary>
            public static void AddParam(string sName, string oVal, ParameterDirection dir, int size, SqlCommand cmd)
            {
                if (size > 0 && oVal != null)
                    oVal = oVal.Substring(0, Math.Min(oVal.Length, size));
                SqlParameter PRM = new SqlParameter(sName, oVal);
                PRM.Direction = dir;
                PRM.SqlDbType = SqlDbType.NVarChar;
                PRM.Size = size;
                cmd.Parameters.Add(PRM);
            }

            /// <summary>
            /// Sends the string as the Text type with no length set.
            /// </summary>
            public static void AddParam(string sName, string oVal, ParameterDirection dir, SqlCommand cmd)
            {
                SqlParameter PRM = new SqlParameter(sName, oVal);
                PRM.Direction = dir;
                PRM.SqlDbType = SqlDbType.Text;
                cmd.Parameters.Add(PRM);
            }



            public static void AddParam(string sName, bool oVal, ParameterDirection dir, SqlCommand cmd)
            {
                SqlParameter PRM = new SqlParameter(sName, oVal);
                PRM.Direction = dir;
                PRM.SqlDbType = SqlDbType.Bit;
                cmd.Parameters.Add(PRM);
            }


            public static void AddParam(string sName, DateTime oVal, ParameterDirection dir, SqlCommand cmd)
            {
                SqlParameter PRM = new SqlParameter(sName, oVal);
                PRM.Direction = dir;
                PRM.SqlDbType = SqlDbType.DateTime;
                cmd.Parameters.Add(PRM);
            }


            /// <summary>
            /// Sends the double under the Decimal type rather than Float.
            /// </summary>
            public static void AddParam(string sName, double oVal, ParameterDirection dir, SqlCommand cmd)
            {
                SqlParameter PRM = new SqlParameter(sName, oVal);
                PRM.Direction = dir;
                PRM.SqlDbType = SqlDbType.Decimal;
                cmd.Parameters.Add(PRM);
            }

            /// <summary>
            /// Reads a parameter by name after execution; the name must match one added earlier or
            /// the lookup throws.
            /// </summary>
            public static object GetOutParamValue(string sName, SqlCommand cmd)
            {
                return cmd.Parameters[sName].Value;
            }

            /// <summary>
            /// Clears the text and parameters but keeps the connection, command type and timeout,
            /// so one command object can run several procedures in turn.
            /// </summary>
            public static void ResetCommand(SqlCommand cmd)
            {
                cmd.CommandText = "";
                cmd.Parameters.Clear();
            }
        }

        //Get dataset from a command using a store proc
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static DataTable GetProcDataSet(string ProcName, SqlCommand cmd)
        {
            VerifyConnection();
            // Failures are only logged, so this empty table is what the caller receives when the
            // procedure fails.
            DataTable _dsResp = new DataTable();
            cmd.Connection = sqlcn;
            cmd.CommandText = ProcName;
            cmd.CommandType = CommandType.StoredProcedure;

            try
            {
                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                {
                    sda.Fill(_dsResp);
                }
            }
            catch (SqlException Ex)
            {
                // The nested try keeps a failure while logging from escaping this method.
                try
                {
                    Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                    Log.Error("Get Proc Dataset", "Connection.cs", "GetProcDataSet (" + ProcName + ")", Ex.Message, 0);
                }
                catch { }
            }
            catch (Exception Ex)
            {
                Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                Log.Error("Get Proc Dataset", "Connection.cs", "GetProcDataSet (" + ProcName + ")", Ex.Message, 0);
            }

            return _dsResp;
        }

        //Get DataSet from SQL Satement
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static DataSet GetDataSet(string sQuery)
        {
            VerifyConnection();
            SqlDataAdapter sqlda = new SqlDataAdapter();
            SqlCommand cmd;
            DataSet ds = new DataSet();
            cmd = new SqlCommand(sQuery, sqlcn);
            // 950-second timeout for long queries, far beyond the 30-second default.
            cmd.CommandTimeout = 950;

            sqlda.SelectCommand = cmd;

            try
            {
                sqlda.Fill(ds);
                // Each successful fill writes an Information event and a database Info entry
                // holding the full query text.
                Utils.LogEvent("Connection Successful", System.Diagnostics.EventLogEntryType.Information);
                Log.Info("Get Dataset", "Connection.cs", "GetDataSet (" + sQuery + ")", "Success", 0);
            }
            catch (SqlException Ex)
            {
                Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                Log.Error("Get Dataset", "Connection.cs", "GetDataSet (" + sQuery + ")", Ex.Message, 0);
            }
            catch (Exception Ex)
            {
                Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                Log.Error("Get Dataset", "Connection.cs", "GetDataSet (" + sQuery + ")", Ex.Message, 0);
            }

            // On failure ds is still an empty DataSet with no tables, not null.
            return ds;
        }

        //Get DataTable from SQL Satement
        public static DataTable GetDataTable(string sQuery)
        {
            DataSet ds = GetDataSet(sQuery);

            if (ds == null) return null;

            // Returns the first result set; a failed query, or one that returns no result set,
            // yields null.
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                return null;
            }
        }

        //Get DataRow from SQL Satement
        public static DataRow GetDataRow(string sQuery)
        {
            DataTable t = GetDataTable(sQuery);
            if (t == null) return null;

            // Only the first row is returned; an empty result gives null.
            if (t.Rows.Count > 0)
            {
                return t.Rows[0];
            }
            else
            {
                return null;
            }
        }

        //Get first row and column from SQL Satement
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static object GetValue(string sQuery)
        {
            VerifyConnection();
            object result;
            SqlCommand cmd = new SqlCommand(sQuery, sqlcn);
            cmd.CommandTimeout = 950;

            try
            {
                // ExecuteScalar gives the first column of the first row, null when there are no
                // rows and DBNull.Value when that cell is NULL.
                result = cmd.ExecuteScalar();
            }
            catch (SqlException Ex)
            {
                try
                {
                    Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                    Log.Error("Get Query Data Value", "Connection.cs", "GetValue (" + sQuery + ")", Ex.Message, 0);
                }
                catch
                {
                    Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                }
                // Errors also return null, so a null result can mean either no rows or a failure.
                return null;
            }
            catch (Exception Ex)
            {
                Utils.LogEvent(Ex.Message, System.Diagnostics.EventLogEntryType.Error);
                Log.Error("Get Query Data Value", "Connection.cs", "GetValue (" + sQuery + ")", Ex.Message, 0);
                return null;
            }

            return result;
        }
    }

}
