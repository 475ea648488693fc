using Db.Quests;
using Game.Quests.Domain;
using UnityEngine;

namespace Game.Quests.Application
{
    /// <summary>
    /// Сервис получения позиции маркера для активного квеста
    /// </summary>
    public interface IQuestMarkerService
    {
        /// <summary>
        /// The result is nullable, so callers must handle a quest that has no marker position.
        /// </summary>
        Vector3? GetMarkerTargetPosition(Quest quest, IQuestsBase questsBase);
    }
}
