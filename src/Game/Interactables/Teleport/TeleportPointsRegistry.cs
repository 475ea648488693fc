/*
 * Keeps a static map from each teleport location id to every live Transform registered under it,
 * so several markers can share one id. Register adds a transform only if its list does not already
 * hold it, and Unregister drops the key once its list is empty. ResolveCandidates flattens the
 * lists for a set of ids into one array. The map is process-wide, so an entry stays until
 * Unregister removes it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Db.Teleport;

namespace Game.Interactables.Teleport
{
    /// <summary>
    /// Глобальный runtime-реестр точек назначения телепортации.
    /// Позволяет резолвить локализованный ID в Transform для использования событием телепортации.
    /// </summary>
    public static class TeleportPointsRegistry
    {
        private static readonly Dictionary<ETeleportLocationId, List<Transform>> IdToPoints
            = new Dictionary<ETeleportLocationId, List<Transform>>();

        /// <summary>
        /// Регистрация точки назначения
        /// </summary>
        public static void Register(ETeleportLocationId pointId, Transform transform)
        {
            // None and null transforms are ignored, so the None key never enters the map.
            if (pointId == ETeleportLocationId.None || transform == null) return;
            if (!IdToPoints.TryGetValue(pointId, out var list))
            {
                list = new List<Transform>(1);
                IdToPoints[pointId] = list;
            }

            // Registering the same transform twice leaves a single entry.
            if (!list.Contains(transform))
                list.Add(transform);
        }

        /// <summary>
        /// Снятие регистрации точки
        /// </summary>
        public static void Unregister(ETeleportLocationId pointId, Transform transform)
        {
            if (pointId == ETeleportLocationId.None || transform == null) return;
            if (!IdToPoints.TryGetValue(pointId, out var list)) return;
            list.Remove(transform);
            // Dropping empty lists means that any key in the map has at least one transform.
            if (list.Count == 0) IdToPoints.Remove(pointId);
        }

        /// <summary>
        /// Разрешение кандидатов для спавна: берет несколько локализованных ID, ищет Transform'ы
        /// и возвращает массив, отфильтрованный по уникальности/непустоте.
        /// </summary>
        public static Transform[] ResolveCandidates(ETeleportLocationId[] pointIds)
        {
            // Returns null both for empty input and for no matches, never an empty array.
            if (pointIds == null || pointIds.Length == 0) return null;
            var resultList = new List<Transform>();

            for (int i = 0; i < pointIds.Length; i++)
            {
                var pointId = pointIds[i];
                if (pointId == ETeleportLocationId.None) continue;
                if (IdToPoints.TryGetValue(pointId, out var transforms) && transforms != null)
                {
                    for (int j = 0; j < transforms.Count; j++)
                    {
                        var t = transforms[j];
                        // Unity's null check also skips destroyed Transforms that are still held
                        // in a list.
                        if (t != null)
                            resultList.Add(t);
                    }
                }
            }

            if (resultList.Count == 0) return null;
            // Distinct collapses a transform reached twice. For example, ids {A, A} with one point
            // registered under A give a one-element array.
            return resultList.Distinct().ToArray();
        }
    }
}
