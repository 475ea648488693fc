/*
 * Queries container entries by parent currency id and calls Initialize before each read of Data.
 * Lookups scan the array in order and take the first match, so a repeated currency id hides later
 * entries from GetContainer and TryGetContainer.
 */
namespace Db.Containers.Impls;

using Db.Utils;
using System.Linq;
using UnityEngine;
using Game.Core.Uids;

[CreateAssetMenu(menuName = "Databases/ContainersBase", fileName = "ContainersBase")]
public class ContainersBase : ARemoteBase<ContainersDataVo>, IContainersBase
{
    protected override string AssetName => "ContainersData";

    public ContainerVo GetContainer(Uid currencyId)
    {
        Initialize();
        return Data.containers.FirstOrDefault(c => c.currencyId == currencyId);
    }

    public ContainerVo[] GetAll()
    {
        Initialize();
        return Data.containers;
    }

    /// <summary>
    /// Same first-match rule as GetContainer, but absence is reported through the return value
    /// instead of only a null.
    /// </summary>
    public bool TryGetContainer(Uid currencyId, out ContainerVo containerVo)
    {
        Initialize();
        foreach (var container in Data.containers)
        {
            if (container.currencyId == currencyId)
            {
                containerVo = container;
                return true;
            }
        }

        containerVo = null;
        return false;
    }

    public bool HasContainer(Uid currencyId)
    {
        Initialize();
        return Data.containers.Any(c => c.currencyId == currencyId);
    }

    public bool CanAddChildCurrency(Uid currencyId, Uid childCurrencyId)
    {
        Initialize();
        // Checks every container with the given id, not just the first, so a later duplicate entry
        // can still allow the child.
        return Data.containers.Any(c => 
            c.currencyId == currencyId && 
            c.childCurrencies.Any(cc => cc.childCurrencyId == childCurrencyId));
    }

    protected override string GetRemoteJson() => string.Empty;
}
