/*
 * A world object collected by suction, identified by Uid. Suction progress is pushed in through
 * UpdateSuctionTime and cleared by ResetSuctionBar.
 */
using UnityEngine;
using Game.Core.Uids;

namespace Game.Core.Interfaces
{
    public interface IGatherable 
    {
        Uid Uid { get; }
        void Gather(Transform viewMuzzleTransform);
        void ResetSuctionBar();

        Vector3 Position { get; }
        EQuestEventIdType qEvtId { get; }

        void UpdateSuctionTime(float currentSuctionTime, float suctionTime);
    }
}
