using Db.Quests;
using Game.Core.Uids;
using UnityEngine;

namespace Game.Quests.Application
{
    /// <summary>
    /// Резолвер позиции цели задачи квеста (маркер на карте).
    /// Реализации разрешают позицию по типу моба, объекта или станции.
    /// </summary>
    public interface IQuestTargetResolver
    {
        /// <summary>
        /// Получить позицию цели задачи для указанного targetId и типа задачи (editor / Db-объекты).
        /// </summary>
        /// <returns>Позиция в мире или null, если цель не найдена</returns>
        Vector3? ResolveTargetPosition(Uid targetId, ObjectiveType type);
    }
}
