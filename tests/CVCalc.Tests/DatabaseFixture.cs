/*
 * Gives the tests a throwaway SQLite database. The constructor runs CVCalc.sql from the test
 * output folder into a new temp file, and xUnit shares this one fixture with every class in the
 * "db" collection. Tests that need altered rows take a private copy through CopyWith and pass it
 * to Delete themselves. Dispose removes the shared file when the collection finishes.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace CVCalc.Tests
{
    /// <summary>Builds a temporary database file from data/CVCalc.sql for the tests.</summary>
    public class DatabaseFixture : IDisposable
    {
        public string DbFile { get; }

        public DatabaseFixture()
        {
            // A fresh GUID per fixture keeps separate runs from colliding on one file name.
            DbFile = Path.Combine(Path.GetTempPath(), "cvcalc-test-" + Guid.NewGuid().ToString("N") + ".db");
            Execute(DbFile, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CVCalc.sql")));
        }

        public static void Execute(string file, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                // The whole script or batch goes through one ExecuteNonQuery call, so CopyWith can
                // pass several statements at once.
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn)) cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A copy of the test database with the given SQL run on it; Delete removes it.</summary>
        public string CopyWith(string sql)
        {
            string file = Path.Combine(Path.GetTempPath(), "cvcalc-copy-" + Guid.NewGuid().ToString("N") + ".db");
            File.Copy(DbFile, file);
            Execute(file, sql);
            return file;
        }

        public static void Delete(string file)
        {
            // Pooled connections can keep the file open, so the pools are cleared before
            // File.Delete.
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }

        public CCVCalc NewCalc()
        {
            CCVCalc calc = new CCVCalc();
            calc.SetDataSource(DbFile);
            return calc;
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(DbFile);
        }
    }

    /// <summary>
    /// Binds the fixture to the collection name used by the test classes' Collection attribute.
    /// </summary>
    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
