/*
 * Station category enum, plus station record lookup by Uid or by category.
 */
namespace Db.Stations
{
    using Game.Core.Uids;

    public enum EStationType
    {
        /// <summary>
        /// First member, so None is the enum's default value 0.
        /// </summary>
        None,
        Cooking,
        Teleport,
        Order,
        EntityState,
        MeatProcessing,
        Shop,
        Item,
    }
    
    public interface IStationsBase
    {
        StationVo GetStation(Uid id);
        StationVo[] GetStationsByType(EStationType type);
    }
}
