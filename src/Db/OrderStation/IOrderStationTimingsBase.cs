/*
 * Read-only order station tuning: int timeouts, long eating and cleaning durations, a float spawn
 * interval and integer min/max random coefficients.
 */
namespace Db.OrderStation
{
    public interface IOrderStationTimingsBase
    {
        int AcceptOrderTimeoutMs { get; }
        int DeliverDishTimeoutMs { get; }
        float MinSpawnIntervalSeconds { get; }
        int MinRandomCoefficient { get; }
        int MaxRandomCoefficient { get; }
        long EatingDurationMs { get; }
        long CleaningDurationMs { get; }
    }
}
