/*
 * Finds a live marker position for an objective from the current scene, ahead of any static
 * lookup. Only the NearestOrderVisitor kind yields a position; every other value returns null so
 * the caller can fall back. For that kind it walks every station and keeps those whose order state
 * is waiting for a visitor, the player or a dish. It reaches each station's visitor through the
 * station's interactable and order-station view, and returns the position of the valid visitor
 * closest to the player.
 */
using Db.Quests;
using Game.Characters.Player;
using Game.Characters.Visitors;
using Game.Quests.Domain;
using Game.Stations;
using UnityEngine;

namespace Game.Quests.Application
{
    using Domain;
    
    /// <summary>
    /// Runtime-резолвер цели маркера квеста с приоритетом runtime-источников.
    /// Фиксированный порядок:
    /// 1) динамическая цель из objective.MarkerRuntimeTarget
    /// </summary>
    public class QuestRuntimeMarkerTargetResolver : IQuestRuntimeMarkerTargetResolver
    {
        private readonly StationFacade _stationFacade;
        private readonly OrderStationDomain _orderStationDomain;
        private readonly PlayerController _playerController;

        public QuestRuntimeMarkerTargetResolver(
            StationFacade stationFacade,
            OrderStationDomain orderStationDomain,
            PlayerController playerController)
        {
            _stationFacade = stationFacade;
            _orderStationDomain = orderStationDomain;
            _playerController = playerController;
        }

        public Vector3? ResolveTargetPosition(Quest quest, QuestObjective objective)
        {
            // None and any value not listed both return null, handing the choice to the static
            // resolver.
            switch (objective.MarkerRuntimeTarget)
            {
                case MarkerRuntimeTargetType.None:
                    return null;
                case MarkerRuntimeTargetType.NearestOrderVisitor:
                    return ResolveNearestOrderVisitor();
                default:
                    return null;
            }
        }

        private Vector3? ResolveNearestOrderVisitor()
        {
            Vector3 playerPosition = _playerController.Position;
            // Starting at float.MaxValue lets the first valid visitor always win; the result stays
            // null when no station qualifies.
            float bestDistanceSqr = float.MaxValue;
            Vector3? bestPosition = null;

            foreach (IStation station in _stationFacade.GetAll())
            {
                if (!IsRelevantOrderStationState(station))
                    continue;

                // Stations without an interactable or an order-station view are skipped without
                // logging.
                var stationInteractable = Interactables.Impls.StationInteractable.GetByStation(station);
                if (stationInteractable == null)
                    continue;

                var orderStationView = stationInteractable.GetStationView<OrderStationView>();
                if (orderStationView == null)
                    continue;

                VisitorView visitor = orderStationView?.CurrentVisitor;
                // A station with no current visitor, or whose visitor is not a valid target, is
                // passed over.
                if (visitor == null || !IsVisitorValidMarkerTarget(station, visitor))
                    continue;

                Vector3 visitorPosition = visitor.transform.position;
                // Squared distance keeps the same ordering as true distance without a square root.
                float distanceSqr = (visitorPosition - playerPosition).sqrMagnitude;
                // Using >= means that on a tie the station met earlier in GetAll keeps the marker.
                if (distanceSqr >= bestDistanceSqr)
                    continue;

                bestDistanceSqr = distanceSqr;
                bestPosition = visitorPosition;
            }

            return bestPosition;
        }


        /// <summary>
        /// Any one of the three waiting states is enough for a station to be considered.
        /// </summary>
        private bool IsRelevantOrderStationState(IStation station)
        {
            return _orderStationDomain.IsWaitingForVisitor(station)
                || _orderStationDomain.IsWaitingForPlayer(station)
                || _orderStationDomain.IsWaitingForDish(station);
        }

        private bool IsVisitorValidMarkerTarget(IStation station, VisitorView visitor)
        {
            // A visitor heading for the exit is no longer a target, nor is any visitor at a
            // station whose state is eating or cleaning.
            if (visitor.CurrentState == EVisitorState.GoToExit)
                return false;

            if (_orderStationDomain.IsEating(station) || _orderStationDomain.IsCleaning(station))
                return false;

            return true;
        }
    }
}
