/*
 * Lists gameplay events that quests track; IGatherable names one through qEvtId.
 */
using Game.Core.Uids;

namespace Game.Core.Interfaces
{
    public enum EQuestEventIdType
    {
        KillResident,
        CollectMushroom,
        CollectGrass,
        CollectVacuum,
        CookMeat,
        Gather,
        CollectCockroach,
    }
}
