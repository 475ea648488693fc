/*
 * Picks the world position a quest marker should point at, or null when no marker should be shown.
 * It looks up the quest's definition to honour showMarker, takes the first objective not yet
 * completed, and asks the runtime resolver for a position, falling back to the static target
 * resolver by target id and objective type. The position found is then checked against the tavern.
 * When exactly one of the player and the target is inside, the marker points to the tavern
 * entrance or exit instead, so the player is led through the door first.
 */
using Db.Quests;
using Game.Core.Uids;
using Game.Quests.Domain;
using Game.Tavern;
using UnityEngine;

namespace Game.Quests.Application
{
    using Domain;
    
    /// <summary>
    /// Сервис для работы с маркерами квестов
    /// </summary>
    public class QuestMarkerService : IQuestMarkerService
    {
        /// <summary>
        /// Asked only after the runtime resolver below returns null; it works from the objective's
        /// target id and type alone.
        /// </summary>
        private readonly IQuestTargetResolver _targetResolver;
        /// <summary>
        /// Asked first, so a live scene position, such as a visitor who moves around, wins over the
        /// static target.
        /// </summary>
        private readonly IQuestRuntimeMarkerTargetResolver _runtimeTargetResolver;
        private readonly ITavernLocationService _tavernLocationService;

        public QuestMarkerService(IQuestTargetResolver targetResolver, IQuestRuntimeMarkerTargetResolver runtimeTargetResolver, ITavernLocationService tavernLocationService)
        {
            _targetResolver = targetResolver;
            _runtimeTargetResolver = runtimeTargetResolver;
            _tavernLocationService = tavernLocationService;
        }

        public Vector3? GetMarkerTargetPosition(Quest quest, IQuestsBase questsBase)
        {
            // Visibility comes from the definition, not from Quest.ShowMarker, and a quest with no
            // definition shows no marker.
            QuestDefinitionVo questDefinition = questsBase.GetQuest(quest.QuestId);
            if (questDefinition == null || !questDefinition.showMarker)
                return null;

            // Фиксированное правило: цель маркера = первая НЕвыполненная цель квеста.
            QuestObjective currentObjective = null;
            foreach (QuestObjective objective in quest.Objectives)
            {
                if (!objective.IsCompleted)
                {
                    currentObjective = objective;
                    break;
                }
            }

            // Reached when every objective is completed or the quest has none; in both cases no
            // marker is shown.
            if (currentObjective == null)
                return null;

            Vector3? runtime = _runtimeTargetResolver.ResolveTargetPosition(quest, currentObjective);
            if (!runtime.HasValue)
            {
                runtime = _targetResolver.ResolveTargetPosition(
                    currentObjective.TargetId,
                    currentObjective.Type);
            }

            // Neither resolver knew the target, so no marker is shown rather than a default
            // position.
            if (!runtime.HasValue)
                return null;

            Vector3 targetPosition = runtime.Value;

            bool isTargetInsideTavern = _tavernLocationService.IsPositionInsideTavern(targetPosition);
            bool isPlayerInsideTavern = _tavernLocationService.IsPlayerInsideTavern();

            // Target inside and player outside: the marker points to the entrance. When both are
            // on the same side, the real target position is returned.
            if (isTargetInsideTavern && !isPlayerInsideTavern)
                return _tavernLocationService.GetTavernEntrancePosition();

            if (!isTargetInsideTavern && isPlayerInsideTavern)
                return _tavernLocationService.GetTavernExitPosition();

            return targetPosition;
        }
    }
}
