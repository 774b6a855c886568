/*
 * Collects statistics events. It can be started and stopped and exposes the event source.
 */
namespace Shared.Interfaces
{
    public interface IStatisticsController
    {
        void AddEvent(object sender, StatDataEvent evnt);
        void Stop();
        void Start();

        IStatisticsEvents StatisticsEvents { get; }
    }
}
