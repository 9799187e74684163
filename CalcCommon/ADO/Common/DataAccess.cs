using System;
using System.Data;
using System.Data.Common;

namespace CalcCommon.ADO.Common
{
    /// <summary>
    /// Data access helpers shared by the calculators. A closed connection is opened for the call
    /// and closed again afterwards, as a data adapter does; an open one is left open.
    /// </summary>
    public static class DataAccess
    {
        public static DataTable GetDataTable(DbConnection conn, string sql, object[] parms)
        {
            DataTable dt = new DataTable();
            bool wasClosed = conn.State == ConnectionState.Closed;
            try
            {
                if (wasClosed) conn.Open();
                using (DbCommand cmd = CreateCommand(conn, sql, parms))
                using (DbDataAdapter adapter = DbProviderFactories.GetFactory(conn).CreateDataAdapter())
                {
                    adapter.SelectCommand = cmd;
                    adapter.Fill(dt);
                }
            }
            finally
            {
                if (wasClosed) conn.Close();
            }
            return dt;
        }

        public static object GetScalar(DbConnection conn, string sql, object[] parms)
        {
            bool wasClosed = conn.State == ConnectionState.Closed;
            try
            {
                if (wasClosed) conn.Open();
                using (DbCommand cmd = CreateCommand(conn, sql, parms))
                {
                    object result = cmd.ExecuteScalar();
                    return result == DBNull.Value ? null : result;
                }
            }
            finally
            {
                if (wasClosed) conn.Close();
            }
        }

        // Values are bound in order to the positional ? markers of the SQL.
        private static DbCommand CreateCommand(DbConnection conn, string sql, object[] parms)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (parms != null)
            {
                foreach (object value in parms)
                {
                    DbParameter p = cmd.CreateParameter();
                    p.Value = value ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }
    }
}
