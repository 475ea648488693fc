/*
 * Serializable container config: each container currency lists the child currencies it accepts,
 * each with a capacity and a per-add amount.
 */
using System;
using Game.Core.Uids;

namespace Db.Containers
{
    [Serializable]
    public class ContainersDataVo
    {
        public ContainerVo[] containers;
    }

    [Serializable]
    public class ContainerVo
    {
        public Uid currencyId;
        public ChildCurrencyVo[] childCurrencies;
    }

    [Serializable]
    public class ChildCurrencyVo
    {
        public Uid childCurrencyId;
        public int capacity;
        public int currencyPerAdd;
    }
}
