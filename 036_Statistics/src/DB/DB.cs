/*
 * Wraps one IDbConnection taken from an IConnectionProvider and opened at construction. Every
 * command method calls Connect first, so the connection is reopened lazily after Disconnect.
 * Commands bind a name-to-value dictionary as parameters, and GetRows turns each result row into
 * an object through a caller-supplied reader function.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Statistics.DB
{
    public class DB : IDB
    {
        private IDbConnection connection;

        public DB(IConnectionProvider provider)
        {
            connection = provider.GetConnection();
            // Opening here means a failure to open surfaces from the constructor, not from the
            // first query.
            connection.Open();
        }

        public void ExecuteCreateCommand(string createTableSQL)
        {
            Connect();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = createTableSQL;
                command.ExecuteNonQuery();
            }
        }

        public void Disconnect()
        {
            connection.Close();
        }

        public void Connect()
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }
        /// <summary>
        /// A null dictionary binds nothing; each key is used verbatim as the parameter name, so it
        /// must match the placeholder written in the SQL text.
        /// </summary>
        private void AddParametersToCommand(Dictionary<string, object> parameters, IDbCommand command)
        {
            if (parameters != null)
            {
                foreach (var keyValue in parameters)
                {
                    var item = command.CreateParameter();
                    item.Value = keyValue.Value;
                    item.ParameterName = keyValue.Key;
                    command.Parameters.Add(item);
                }
            }
        }

        public int ExecuteCommand(string commandText, Dictionary<string, object> parameters = null)
        {
            Connect();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                AddParametersToCommand(parameters, command);
                // Returns the affected-row count that the provider reports.
                return command.ExecuteNonQuery();
            }
        }

        public List<T> GetRows<T>(string query, Func<IDataReader, T> objectReader, Dictionary<string, object> parameters = null)
        {
            var items = new List<T>();
            Connect();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = query;
                AddParametersToCommand(parameters, command);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The callback sees the reader positioned on the current row and must read
                        // its columns before returning, since the reader is disposed after the
                        // loop.
                        items.Add(objectReader(reader));
                    }
                }
            }
            return items;
        }
    }
}
