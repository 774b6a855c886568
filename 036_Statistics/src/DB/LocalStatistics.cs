/*
 * Stores pending statistics payloads as JSON text rows in a SQLite table named Statistics, each
 * tagged with a UUID, a state and a retry count and addressed by its rowid. Both constructors
 * create the table if needed, so later calls can rely on it existing. Rows are added with the
 * current time, read back in batches per UUID, updated as their state changes, and removed one by
 * one, by age or all together. Dispose disconnects the database once.
 */
using Statistics.DB.SQLite;
using System;
using System.Collections.Generic;
using Shared;

namespace Statistics.DB
{
    public class LocalStatistics : ILocalStatistics, IDisposable
    {

        #region Fields

        IDB db;
        bool isDisposed;
        /// <summary>
        /// The column defaults (State 1, NumRetries 0) fill values that AddItem leaves out, and IF
        /// NOT EXISTS makes repeated construction harmless.
        /// </summary>
        const string createTableQuery = "CREATE TABLE IF NOT EXISTS Statistics(DateTimeAdded DateTime NOT NULL, UUID nvarchar(255) NOT NULL, State INTEGER DEFAULT 1, NumRetries INTEGER DEFAULT 0, StatData Text NOT NULL)";

        #endregion


        #region Constructors
        public LocalStatistics(string pathToDB)
        {
            // For pathToDB "C:/data" this gives "Data Source=C:/data/statistics.db;Version=3;".
            string dbPath = string.Format("Data Source=" + pathToDB +
                                                        "/statistics.db" +
                                                         ";Version=3;");

            db = new DB(new SQLiteConnectionProvider(dbPath, pathToDB));
            EnsureTable();
        }
        /// <summary>
        /// Lets callers supply their own IDB; the table is still ensured.
        /// </summary>
        public LocalStatistics(IDB db)
        {
            this.db = db;
            EnsureTable();
        }

		#endregion

		#region Private methods

        void EnsureTable()
        {
            db.ExecuteCreateCommand(createTableQuery);
        }
        #endregion

        /// <summary>
        /// Only the time, UUID and JSON are written; State and NumRetries come from the column
        /// defaults. DateTime.Now is local time, so thresholds passed to Delete compare against
        /// local time.
        /// </summary>
        public int AddItem(string uuid, string json)
        {

            string query = @"INSERT INTO [Statistics] " +
                            "(DateTimeAdded ,UUID ,StatData)" +
                            " VALUES ( @DateTimeAdded , @UUID , @StatData)";

            var dict = new Dictionary<string, object>()
            {
                { "@DateTimeAdded", DateTime.Now },
                { "@UUID", uuid },
                { "@StatData", json }
            };

            return db.ExecuteCommand(query, dict);
            
        }
        /// <summary>
        /// A null state returns rows in any state for the UUID, and batchSize caps the count (100
        /// by default). The selected column order must match the indexes used in ReadData.
        /// </summary>
        public List<LocalStatRecord> ReadItems(string uuid, StateEnum? state, int batchSize = 100)
        {
            string query;
            if (state.HasValue)
            {
                query = @"Select rowid, DateTimeAdded, UUID, State, NumRetries, StatData from Statistics" +
                        $" where UUID=@UUID and State={(int)state.Value} LIMIT {batchSize}";
            }
            else
            {
                query = @"Select rowid, DateTimeAdded, UUID, State, NumRetries, StatData from Statistics" +
                        $" where UUID=@UUID LIMIT {batchSize}";
            }

            var dict = new Dictionary<string, object>()
            {
                {"@UUID", uuid}
            };

            return db.GetRows<LocalStatRecord>(query, ReadData, dict);
        }

        /// <summary>
        /// Sets the retry count together with the state; the overload below changes only the state.
        /// </summary>
        public int Update(long rowId, StateEnum state, int numRetries)
        {
            string query = "Update [Statistics] set State=@State, NumRetries = @NumRetries where rowid = @RowId";
            var dict = new Dictionary<string, object>()
            {
                {"@RowId", rowId},
                {"@State", (int)state},
                {"@NumRetries", numRetries}
            };

            return db.ExecuteCommand(query, dict);
        }

        public int Update(long rowId, StateEnum state)
        {
            string query = "Update [Statistics] set State=@State where rowid = @RowId";
            var dict = new Dictionary<string, object>()
            {
                {"@RowId", rowId},
                {"@State", (int)state}
            };

            return db.ExecuteCommand(query, dict);
        }


        /// <summary>
        /// Reads by position: 0 rowid, 1 time, 2 UUID, 3 state, 4 retries, 5 JSON, as selected in
        /// ReadItems.
        /// </summary>
        static LocalStatRecord ReadData(System.Data.IDataReader reader)
        {

            return new LocalStatRecord()
            {
                RowId = reader.GetInt64(0),
                DateTimeAdded = reader.GetDateTime(1),
                UUID = reader.GetString(2),
                State = (StateEnum)reader.GetInt32(3),
                NumRetries = reader.GetInt32(4),
                StatData = reader.GetString(5),
            };
        }

        public int DeleteRecord(long rowid)
        {
            var query = $"delete from statistics where rowid={rowid}";
            return db.ExecuteCommand(query, null);
        }

        public int EmptyTable()
        {
            var query = $"delete from statistics";
            return db.ExecuteCommand(query, null);
        }

        /// <summary>
        /// Strictly older than the threshold; a row added at exactly that time is kept.
        /// </summary>
        public int Delete(DateTime threshold)
        {
            var query = "delete from statistics where DateTimeAdded < @Threshold";
            var dict = new Dictionary<string, object>()
            {
                {"@Threshold", threshold}
            };
            return db.ExecuteCommand(query, dict);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The isDisposed flag makes repeated Dispose calls disconnect only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            if (disposing)
            {
                db.Disconnect();
            }

            isDisposed = true;
        }

        #endregion
    }

}
