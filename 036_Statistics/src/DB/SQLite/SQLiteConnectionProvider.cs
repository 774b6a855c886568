/*
 * Builds SQLite connections from a fixed connection string; the two-argument constructor first
 * creates the given directory if it is missing, so it exists before any connection opens.
 */
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace Statistics.DB.SQLite
{
    public class SQLiteConnectionProvider : IConnectionProvider
    {
        private readonly string connectionString;

        public SQLiteConnectionProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        private void EnsureDirectory(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public SQLiteConnectionProvider(string connectionString, string directory)
        {
            EnsureDirectory(directory);
            this.connectionString = connectionString;
        }

        public IDbConnection GetConnection()
        {
            // Returns a new, unopened connection on each call; DB opens it.
            return new SQLiteConnection(connectionString);
        }
    }
}
