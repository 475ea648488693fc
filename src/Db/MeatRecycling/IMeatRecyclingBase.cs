/*
 * Per-level station data for meat recycling, looked up by integer level or listed whole.
 */
namespace Db.MeatRecycling
{
    public interface IMeatRecyclingBase
    {
        StationLevelVo GetLevelData(int stationLevel);
        StationLevelVo[] GetAllLevels();
    }
}
