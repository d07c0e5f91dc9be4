/*
 * Reads query and stored-procedure results into DataTables for callers that hand over
 * System.Data.SqlClient SqlParameter objects, which serve only to carry a name and a value into
 * MySqlConnector commands. Fill does both table calls: it opens a connection, copies the
 * parameters, and for a procedure asks information_schema which IN parameters it declares, adding
 * each one the caller left out as NULL. Scalar calls run on their own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MySqlConnector;

namespace SqlRun
{
    /// <summary>The program's database helper: ADO.NET over MySqlConnector (MariaDB). Each call opens and closes its
    /// own connection, so one instance may be shared across threads. Errors are thrown to the caller.</summary>
    public class SqlExec
    {
        private readonly string connectionString;

        public SqlExec(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataTable RunSqlReturnTable(string sql, params SqlParameter[] ps)
        {
            return Fill(sql, CommandType.Text, ps);
        }

        public DataTable RunSqlReturnDataTable(string sql)
        {
            return Fill(sql, CommandType.Text, null);
        }

        /// <summary>First column of the first row; null when there is no row, DBNull for a NULL value.</summary>
        public object RunTSqlScalar(string sql)
        {
            using (var con = new MySqlConnection(connectionString))
            using (var cmd = new MySqlCommand(sql, con))
            {
                con.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Calls the stored procedure with named parameters; a declared parameter the caller left out gets NULL.</summary>
        public DataTable RunProcedureDR(string procName, params SqlParameter[] parameters)
        {
            return Fill(procName, CommandType.StoredProcedure, parameters);
        }

        private static string Bare(string name)
        {
            return (name ?? "").TrimStart('@', '?');
        }

        private DataTable Fill(string sql, CommandType type, SqlParameter[] ps)
        {
            using (var con = new MySqlConnection(connectionString))
            using (var cmd = new MySqlCommand(sql, con) { CommandType = type })
            {
                con.Open();
                // Case-insensitive set of the bare names the caller supplied, so a declared
                // parameter already given is not added a second time.
                var given = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in ps ?? new SqlParameter[0])
                {
                    if (p == null) continue;
                    // Procedure parameters go in under bare names, while text-command parameters
                    // keep the caller's spelling; a null Value is sent as DBNull.
                    cmd.Parameters.AddWithValue(type == CommandType.StoredProcedure ? Bare(p.ParameterName) : p.ParameterName, p.Value ?? DBNull.Value);
                    given.Add(Bare(p.ParameterName));
                }
                if (type == CommandType.StoredProcedure)
                {
                    // Example: the procedure declares IN a and IN b and the caller passes only
                    // "@a", so b is added with a NULL value.
                    foreach (var name in DeclaredParameters(con, sql))
                        if (given.Add(name))
                            cmd.Parameters.AddWithValue(name, DBNull.Value);
                }
                var dt = new DataTable();
                using (var da = new MySqlDataAdapter(cmd))
                    da.Fill(dt);
                return dt;
            }
        }

        private static List<string> DeclaredParameters(MySqlConnection con, string procName)
        {
            var names = new List<string>();
            using (var cmd = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
                "AND SPECIFIC_NAME = @name AND PARAMETER_MODE = 'IN' ORDER BY ORDINAL_POSITION", con))
            {
                cmd.Parameters.AddWithValue("@name", procName);
                // The reader is disposed before the adapter runs on the same connection, since a
                // connection allows only one open reader at a time.
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read())
                        names.Add(rd.GetString(0));
            }
            return names;
        }
    }
}
