/*
 * Serializable gatherable config: each entry has an id, a name, and a currency id, currency name
 * and amount.
 */
using System;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using Game.Core.Uids;

namespace Db.Gatherable
{
    [Serializable]
    public class GatherableDataVo
    {
        public GatherableVo[] gatherables;
    }

    [Serializable]
    public class GatherableVo
    {
        public Uid id;
        public Uid currencyId;
        public string name;
        public string currencyName;
        public int currencyAmount;
    }
}
