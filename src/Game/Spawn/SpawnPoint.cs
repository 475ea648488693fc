using UnityEngine;

namespace Game.Spawn
{
    /// <summary>
    /// Компонент точки спавна для размещения в сцене
    /// Поместите этот компонент на пустые объекты, где нужно спавнить предметы
    /// </summary>
    public class SpawnPoint : MonoBehaviour
    {
        [SerializeField] 
        private ESpawnPointType pointType;

        [SerializeField]
        private Color _gizmoColor = Color.green;

        [SerializeField]
        private float _gizmoRadius = 0.5f;

        [Header("Визуализация радиуса спавна")]
        [Tooltip("Показывать радиус спавна в редакторе (для наглядности)")]
        [SerializeField] 
        private bool _showSpawnRadius = false;

        /// <summary>
        /// Drawing only; the actual scatter radius comes from SpawnData.SpawnRadius.
        /// </summary>
        [Tooltip("Радиус для визуализации (должен совпадать с радиусом в SpawnData)")]
        [SerializeField] 
        private float _visualSpawnRadius = 2f;

        [SerializeField]
        private Color _radiusGizmoColor = new Color(0f, 1f, 0f, 0.2f);

        [Header("Визуализация проверки terrain")]
        [Tooltip("Показывать Raycast для проверки высоты terrain")]
        [SerializeField] 
        private bool _showTerrainCheck = false;

        /// <summary>
        /// Drawing only; it is not linked to SpawnData.RaycastStartOffset, so the two must be kept
        /// in step by hand.
        /// </summary>
        [Tooltip("Высота начала Raycast (для визуализации)")]
        [SerializeField] 
        private float _visualRaycastOffset = 10f;

        [Tooltip("Длина Raycast (для визуализации)")]
        [SerializeField] 
        private float _visualRaycastDistance = 50f;

        [Header("Визуализация проверки коллизий")]
        [Tooltip("Показывать радиус проверки коллизий")]
        [SerializeField] 
        private bool _showCollisionCheck = false;

        /// <summary>
        /// Drawing only; the real check uses SpawnData.CollisionCheckRadius.
        /// </summary>
        [Tooltip("Радиус для визуализации проверки коллизий")]
        [SerializeField] 
        private float _visualCollisionRadius = 0.5f;

        /// <summary>
        /// Runtime state only; it is not serialized and resets when the scene reloads.
        /// </summary>
        private bool _isOccupied;
        public ESpawnPointType PointType => pointType;

        /// <summary>
        /// Помечена ли точка как занятая (например объектом из пула)
        /// </summary>
        public bool IsOccupied => _isOccupied;

        /// <summary>
        /// Возвращает позицию точки спавна
        /// </summary>
        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Возвращает ротацию точки спавна
        /// </summary>
        public Quaternion GetRotation()
        {
            return transform.rotation;
        }

        /// <summary>
        /// Установить состояние занятости точки
        /// </summary>
        public void SetOccupied(bool value)
        {
            _isOccupied = value;
        }

        /// <summary>
        /// Runs every editor repaint; red marks a point occupied while the game runs.
        /// </summary>
        private void OnDrawGizmos()
        {
            // Рисуем основную точку спавна
            Gizmos.color = _isOccupied ? Color.red : _gizmoColor;
            Gizmos.DrawWireSphere(transform.position, _gizmoRadius);

            // Рисуем направление
            Gizmos.DrawLine(transform.position, transform.position + transform.forward * _gizmoRadius * 2f);

            // Визуализируем радиус спавна
            if (_showSpawnRadius && _visualSpawnRadius > 0f)
            {
                Gizmos.color = _radiusGizmoColor;
                DrawCircle(transform.position, _visualSpawnRadius, 32);
            }

            // Визуализируем проверку terrain
            if (_showTerrainCheck)
            {
                DrawTerrainCheckGizmo();
            }

            // Визуализируем проверку коллизий
            if (_showCollisionCheck)
            {
                DrawCollisionCheckGizmo();
            }
        }

        private void OnDrawGizmosSelected()
        {
            // Когда объект выбран - показываем более подробную информацию
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(transform.position, _gizmoRadius);

            // Показываем радиус с более яркими цветами
            if (_showSpawnRadius && _visualSpawnRadius > 0f)
            {
                Gizmos.color = new Color(_radiusGizmoColor.r, _radiusGizmoColor.g, _radiusGizmoColor.b, 0.5f);
                DrawCircle(transform.position, _visualSpawnRadius, 64);
                
                // Заполненный круг
                Gizmos.color = new Color(_radiusGizmoColor.r, _radiusGizmoColor.g, _radiusGizmoColor.b, 0.1f);
                DrawFilledCircle(transform.position, _visualSpawnRadius, 32);
            }
        }

        /// <summary>
        /// Рисует окружность в горизонтальной плоскости
        /// </summary>
        private void DrawCircle(Vector3 center, float radius, int segments)
        {
            // With 32 segments each step is 11.25 degrees.
            float angleStep = 360f / segments;
            // Starts at angle 0 on +X; the loop ends at i == segments, which brings the circle
            // back to that start point.
            Vector3 lastPoint = center + new Vector3(radius, 0f, 0f);

            for (int i = 1; i <= segments; i++)
            {
                float angle = angleStep * i * Mathf.Deg2Rad;
                Vector3 point = center + new Vector3(
                    Mathf.Cos(angle) * radius,
                    0f,
                    Mathf.Sin(angle) * radius
                );

                Gizmos.DrawLine(lastPoint, point);
                lastPoint = point;
            }
        }

        /// <summary>
        /// Рисует заполненный круг (заливку) в горизонтальной плоскости
        /// </summary>
        private void DrawFilledCircle(Vector3 center, float radius, int segments)
        {
            // Используем сетку из линий для создания заливки
            float angleStep = 360f / segments;
            for (int i = 0; i < segments; i++)
            {
                float angle1 = angleStep * i * Mathf.Deg2Rad;
                float angle2 = angleStep * (i + 1) * Mathf.Deg2Rad;

                Vector3 p1 = center + new Vector3(
                    Mathf.Cos(angle1) * radius,
                    0f,
                    Mathf.Sin(angle1) * radius
                );

                Vector3 p2 = center + new Vector3(
                    Mathf.Cos(angle2) * radius,
                    0f,
                    Mathf.Sin(angle2) * radius
                );

                // Соединяем центр с точками окружности
                Gizmos.DrawLine(center, p1);
                Gizmos.DrawLine(p1, p2);
                Gizmos.DrawLine(p2, center);
            }
        }

        /// <summary>
        /// Визуализация проверки terrain (Raycast)
        /// </summary>
        private void DrawTerrainCheckGizmo()
        {
            Vector3 origin = transform.position + Vector3.up * _visualRaycastOffset;
            Vector3 direction = Vector3.down;
            float distance = _visualRaycastDistance;

            // Рисуем основной Raycast
            Vector3 endPoint = origin + direction * distance;
            
            // Попробуем найти точку пересечения для визуализации
            if (Physics.Raycast(origin, direction, out RaycastHit hit, distance))
            {
                // Рисуем линию до точки удара (зелёная)
                Gizmos.color = Color.green;
                Gizmos.DrawLine(origin, hit.point);
                
                // Рисуем точку удара (жёлтая сфера)
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(hit.point, 0.2f);
                
                // Рисуем нормаль поверхности
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(hit.point, hit.point + hit.normal * 1f);
            }
            else
            {
                // Если не попали - рисуем красную линию
                Gizmos.color = Color.red;
                Gizmos.DrawLine(origin, endPoint);
            }

            // Рисуем точку начала Raycast (синяя)
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(origin, 0.15f);
        }

        /// <summary>
        /// Визуализация проверки коллизий
        /// </summary>
        private void DrawCollisionCheckGizmo()
        {
            // Рисуем несколько сфер проверки вокруг точки спавна (если есть радиус спавна)
            if (_showSpawnRadius && _visualSpawnRadius > 0f)
            {
                // Рисуем несколько точек проверки по окружности
                int samples = 5;
                for (int i = 0; i < samples; i++)
                {
                    // With 5 samples the points sit 72 degrees apart.
                    float angle = (360f / samples) * i * Mathf.Deg2Rad;
                    float distance = _visualSpawnRadius * 0.7f;
                    Vector3 checkPoint = transform.position + new Vector3(
                        Mathf.Cos(angle) * distance,
                        0f,
                        Mathf.Sin(angle) * distance
                    );

                    // Проверяем, есть ли коллизии
                    bool hasCollision = Physics.CheckSphere(checkPoint, _visualCollisionRadius);

                    // Цвет зависит от того, есть ли коллизии
                    if (hasCollision)
                    {
                        Gizmos.color = new Color(1f, 0f, 0f, 0.3f); // Красный - есть коллизии
                    }
                    else
                    {
                        Gizmos.color = new Color(0f, 1f, 0f, 0.3f); // Зелёный - свободно
                    }

                    Gizmos.DrawSphere(checkPoint, _visualCollisionRadius);
                    Gizmos.color = hasCollision ? Color.red : Color.green;
                    Gizmos.DrawWireSphere(checkPoint, _visualCollisionRadius);
                }
            }

            // Проверяем коллизии в центре точки спавна
            bool hasCenterCollision = Physics.CheckSphere(transform.position, _visualCollisionRadius);
            Gizmos.color = hasCenterCollision ? new Color(1f, 0f, 0f, 0.3f) : new Color(0f, 1f, 0f, 0.3f);
            Gizmos.DrawSphere(transform.position, _visualCollisionRadius);
            Gizmos.color = hasCenterCollision ? Color.red : Color.green;
            Gizmos.DrawWireSphere(transform.position, _visualCollisionRadius);
        }
    }
}
