/*
 * Sends a JSON statistics payload asynchronously and checks whether a connection can be made.
 */
using System.Threading.Tasks;

namespace Shared
{
    public interface IStatisticsService
    {
        Task<bool> AddAsync(string json);
        bool CanConnect();
    }

}
