/*
 * Serializable order station timings in seconds. The field initializers are the values a newly
 * constructed instance holds until serialized data replaces them.
 */
using System;

namespace Db.OrderStation
{
    [Serializable]
    public class OrderStationTimingsVo
    {
        public int acceptOrderTimeoutSeconds = 60;
        public int deliverDishTimeoutSeconds = 60;
        public float minSpawnIntervalSeconds = 10f;
        public int minRandomCoefficient = 5;
        public int maxRandomCoefficient = 30;
        public int eatingDurationSeconds = 60;
        public int cleaningDurationSeconds = 20;
    }
}
