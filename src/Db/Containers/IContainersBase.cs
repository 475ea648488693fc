/*
 * Container record lookups keyed by Uid, with a Try variant, a presence check and a child-currency
 * rule.
 */
namespace Db.Containers
{
    using Game.Core.Uids;

    public interface IContainersBase
    {
        ContainerVo GetContainer(Uid currencyId);
        ContainerVo[] GetAll();
        bool TryGetContainer(Uid currencyId, out ContainerVo containerVo);
        bool HasContainer(Uid currencyId);
        /// <summary>
        /// Asks whether childCurrencyId may go inside the container keyed by currencyId.
        /// </summary>
        bool CanAddChildCurrency(Uid currencyId, Uid childCurrencyId);
    }

}
