/*
 * Declares a database contract for opening and closing a connection, running table-creation and
 * parameterized commands, and reading query results as typed rows.
 */
using System.Collections.Generic;
using System.Data;

namespace Statistics.DB
{
    public interface IDB
    {
        void Connect();
        void Disconnect();
        void ExecuteCreateCommand(string createTableSQL);
        int ExecuteCommand(string commandText, Dictionary<string, object> parameters = null);
        /// <summary>
        /// The caller supplies objectReader, which turns an IDataReader into a T.
        /// </summary>
        List<T> GetRows<T>(string query, System.Func<IDataReader, T> objectReader, Dictionary<string, object> parameters = null);
    }
}
