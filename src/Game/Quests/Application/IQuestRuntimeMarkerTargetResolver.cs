using Game.Quests.Domain;
using UnityEngine;

namespace Game.Quests.Application
{
    /// <summary>
    /// Резолвер позиции цели objective по рантайм-данным (DistrictObjectData и т.п.).
    /// Используется в рантайме; методы без параметров Db применимы в Editor.
    /// </summary>
    public interface IQuestRuntimeMarkerTargetResolver
    {
        /// <summary>
        /// Позиция маркера для указанного objective (только рантайм-сущности, например DistrictObjectData).
        /// </summary>
        Vector3? ResolveTargetPosition(Quest quest, QuestObjective objective);
    }
}
