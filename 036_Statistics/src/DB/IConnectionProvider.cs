/*
 * Supplies the connection DB opens once and reuses for every command.
 */
using System.Data;

namespace Statistics.DB
{
    public interface IConnectionProvider
    {
        IDbConnection GetConnection();
    }
}
