using System.Collections.Generic;

using UnityEngine;

using UnityEngine.Rendering;



/// <summary>

/// Генератор CapsuleCollider'ов для 3D-объекта на основе его MeshFilter и MeshRenderer

/// с анализом изгиба и сохранением высоты объекта.

/// </summary>

public static class CapsuleColliderGenerator

{

    /// <summary>

    /// Добавляет CapsuleCollider'ы к объекту с учетом изгиба и сохранением высоты.

    /// </summary>

    /// <param name="obj">GameObject для добавления коллайдеров</param>

    /// <param name="mf">MeshFilter объекта</param>

    /// <param name="mr">MeshRenderer объекта</param>

    public static void AddCapsuleColliders(GameObject obj, MeshFilter mf, MeshRenderer mr)

    {

        // Colliders go onto obj with centres in mesh-local space, so the mesh should be drawn with
        // obj's own transform.
        if (mf.sharedMesh == null)

        {

            return;

        }



        Bounds bounds = mf.sharedMesh.bounds;

        Vector3 size = bounds.size;

        

        // Определяем основную ось (ось с наибольшей длиной)

        // 0 = X, 1 = Y, 2 = Z

        int mainAxis = 0; // По умолчанию X

        // Ties keep the earlier axis: a cube gets X, and equal Y and Z longer than X gets Y.
        float mainAxisLength = size.x;

        

        if (size.y > mainAxisLength)

        {

            mainAxis = 1; // Y

            mainAxisLength = size.y;

        }

        if (size.z > mainAxisLength)

        {

            mainAxis = 2; // Z

            mainAxisLength = size.z;

        }



        // Анализ изгиба - определяем, нужно ли разбивать на сегменты

        int segmentCount = AnalyzeBendAndGetSegments(obj, mf, mr, mainAxis, mainAxisLength);

        

        // Создаем CapsuleCollider'ы для каждого сегмента

        CreateCapsuleCollidersForSegments(obj, mf, mr, mainAxis, segmentCount, bounds, size);

    }



    /// <summary>

    /// Анализирует изгиб объекта вдоль основной оси и определяет количество сегментов.

    /// </summary>

    private static int AnalyzeBendAndGetSegments(GameObject obj, MeshFilter mf, MeshRenderer mr, 

        int mainAxis, float mainAxisLength)

    {

        // Returns 1 when every slice is narrow enough for a single capsule, otherwise 5 to 7 by
        // how slender the mesh is.
        Mesh mesh = mf.sharedMesh;

        if (mesh == null || mesh.vertexCount == 0)

        {

            return 1; // Один сегмент по умолчанию

        }



        Vector3[] vertices = mesh.vertices;

        int vertexCount = vertices.Length;

        Bounds localBounds = mesh.bounds;

        

        // Определяем начало диапазона по основной оси

        float axisMin = localBounds.min[mainAxis];

        

        // Делим основную ось на сегменты для анализа изгиба

        int analysisSegments = 4; // Количество сегментов для анализа

        // Example: length 2 gives four slices of 0.5. A zero length makes every slice empty, so
        // the result is 1.
        float segmentSize = mainAxisLength / analysisSegments;

        

        // Находим центральную точку для каждого сегмента и отклонения от неё

        int perpendicularAxis1 = (mainAxis == 0) ? 1 : 0; // X или Y

        // Perpendicular pair: X gives (Y,Z), Y gives (X,Z), Z gives (X,Y).
        int perpendicularAxis2 = (mainAxis == 2) ? 1 : 2; // Y или Z

        

        if (mainAxis == 1) // Y

        {

            perpendicularAxis1 = 0; // X

            perpendicularAxis2 = 2; // Z

        }

        

        bool needsSegmentation = false;

        float refP1 = 0f, refP2 = 0f;

        bool hasRefCenter = false;

        

        // Анализируем каждый сегмент

        for (int seg = 0; seg < analysisSegments; seg++)

        {

            float segMin = axisMin + seg * segmentSize;

            float segMax = segMin + segmentSize;

            

            // Находим центр вершин в этом сегменте по перпендикулярным осям

            float sumP1 = 0f, sumP2 = 0f;

            int count = 0;

            

            for (int i = 0; i < vertexCount; i++)

            {

                float axisValue = vertices[i][mainAxis];

                // Half-open slice; vertices exactly at the far end fall in no slice during this
                // check.
                if (axisValue >= segMin && axisValue < segMax)

                {

                    sumP1 += vertices[i][perpendicularAxis1];

                    sumP2 += vertices[i][perpendicularAxis2];

                    count++;

                }

            }

            

            if (count > 0)

            {

                float centerP1 = sumP1 / count;

                float centerP2 = sumP2 / count;

                

                // Вычисляем смещение центра сегмента относительно центра первого сегмента

                if (!hasRefCenter)

                {

                    refP1 = centerP1;

                    refP2 = centerP2;

                    hasRefCenter = true;

                }

                // The larger per-axis offset is used here, not the Euclidean one.
                float maxDeviation = Mathf.Max(Mathf.Abs(centerP1 - refP1), Mathf.Abs(centerP2 - refP2));

                

                // Если отклонение значительное (больше 20% от размера сегмента), 

                // то нужно разбивать объект

                if (maxDeviation > segmentSize * 0.2f)

                {

                    // Example: with slices of 0.5, any slice centre more than 0.1 from the first
                    // slice centre triggers splitting; one such slice decides.
                    needsSegmentation = true;

                    break;

                }

            }

        }

        

        if (needsSegmentation)

        {

            // Определяем оптимальное количество сегментов в зависимости от длины

            Vector3 sizeCheck = localBounds.size;

            float perpendicularSize = (sizeCheck[perpendicularAxis1] + sizeCheck[perpendicularAxis2]) / 2f;

            // Example: length 3 with perpendicular sizes 0.5 and 1 averages 0.75, ratio 4, which
            // gives 6 since 7 needs more than 4. The 0.001 floor keeps flat meshes from dividing
            // by zero.
            float segmentAspectRatio = mainAxisLength / Mathf.Max(perpendicularSize, 0.001f);

            

            // Чем длиннее объект, тем больше сегментов

            if (segmentAspectRatio > 4f)

            {

                return 7; // Очень длинный объект - много сегментов

            }

            else if (segmentAspectRatio > 2f)

            {

                return 6; // Длинный объект - больше сегментов

            }

            else

            {

                return 5; // Средний объект - стандартное количество

            }

        }

        

        return 1; // Один сегмент - без разбиения

    }



    /// <summary>

    /// Создает CapsuleCollider'ы для каждого сегмента объекта.

    /// </summary>

    private static void CreateCapsuleCollidersForSegments(GameObject obj, MeshFilter mf, MeshRenderer mr,

        int mainAxis, int segmentCount, Bounds localBounds, Vector3 boundsSize)

    {

        // One capsule per equal slice along mainAxis, each fitted to that slice's vertices;
        // colliders already on obj are left in place.
        Mesh mesh = mf.sharedMesh;

        if (mesh == null)

        {

            return;

        }



        Vector3[] vertices = mesh.vertices;

        int vertexCount = vertices.Length;

        

        // Используем размеры границ (высоту) объекта для расчетов

        float axisLength = boundsSize[mainAxis];

        // segmentCount comes from the analysis as 1, 5, 6 or 7, so this never divides by zero.
        float segmentSize = axisLength / segmentCount;

        

        int perpendicularAxis1 = (mainAxis == 0) ? 1 : 0;

        int perpendicularAxis2 = (mainAxis == 2) ? 1 : 2;

        

        if (mainAxis == 1) // Y

        {

            perpendicularAxis1 = 0;

            perpendicularAxis2 = 2;

        }



        // Используем локальные границы для корректного расчета позиций

        float axisMin = localBounds.min[mainAxis];

        Vector3 boundsCenter = localBounds.center;



        // Создаем CapsuleCollider для каждого сегмента

        for (int seg = 0; seg < segmentCount; seg++)

        {

            // Вычисляем диапазон для этого сегмента

            // Используем компоненты границ (высоту) для гарантированного покрытия

            float segMin = axisMin + seg * segmentSize;

            float segMax;

            // The last slice ends at the true maximum rather than a summed position, so float
            // drift cannot leave a strip uncovered.
            if (seg == segmentCount - 1)

            {

                // Последний сегмент - заканчивается точно на границе объекта

                segMax = axisMin + axisLength;

            }

            else

            {

                segMax = segMin + segmentSize;

            }

            

            // Вычисляем центр сегмента по осевой оси (в локальных координатах)

            float segmentCenterAxis = (segMin + segMax) / 2f;

            

            // Фактическая длина сегмента по основной оси

            float segmentLength = segMax - segMin;

            

            // Находим центр вершин в этом сегменте по перпендикулярным осям

            float sumP1 = 0f, sumP2 = 0f;

            int count = 0;

            

            for (int i = 0; i < vertexCount; i++)

            {

                float axisValue = vertices[i][mainAxis];

                // Включаем вершины с границей, чтобы покрыть весь сегмент полностью

                // Для последнего сегмента включаем все вершины до конца

                if (seg == segmentCount - 1)

                {

                    // Inclusive upper bound so vertices on the far face belong to the last slice.
                    if (axisValue >= segMin && axisValue <= segMax)

                    {

                        sumP1 += vertices[i][perpendicularAxis1];

                        sumP2 += vertices[i][perpendicularAxis2];

                        count++;

                    }

                }

                else

                {

                    if (axisValue >= segMin && axisValue < segMax)

                    {

                        sumP1 += vertices[i][perpendicularAxis1];

                        sumP2 += vertices[i][perpendicularAxis2];

                        count++;

                    }

                }

            }

            

            // An empty slice falls back to the bounds centre on both perpendicular axes.
            float segmentCenterP1 = boundsCenter[perpendicularAxis1];

            float segmentCenterP2 = boundsCenter[perpendicularAxis2];

            

            if (count > 0)

            {

                segmentCenterP1 = sumP1 / count;

                segmentCenterP2 = sumP2 / count;

            }

            

            // Вычисляем максимальное отклонение от центра сегмента

            List<float> deviations = new List<float>();

            for (int i = 0; i < vertexCount; i++)

            {

                float axisValue = vertices[i][mainAxis];

                // Для последнего сегмента используем включающее условие для максимального покрытия

                bool isInSegment = (seg == segmentCount - 1) 

                    ? (axisValue >= segMin && axisValue <= segMax)

                    : (axisValue >= segMin && axisValue < segMax);

                    

                if (isInSegment)

                {

                    float devP1 = vertices[i][perpendicularAxis1] - segmentCenterP1;

                    float devP2 = vertices[i][perpendicularAxis2] - segmentCenterP2;

                    // Euclidean radial distance here, unlike the per-axis centre offset used in the
                    // analysis.
                    float deviation = Mathf.Sqrt(devP1 * devP1 + devP2 * devP2);

                    deviations.Add(deviation);

                }

            }



            // Вычисляем радиус для CapsuleCollider с гарантированным покрытием меша

            float capsuleRadius;

            if (deviations.Count == 0)

            {

                // Если нет вершин - используем размеры границ как базу с увеличением

                float basicRadius = Mathf.Max(boundsSize[perpendicularAxis1], boundsSize[perpendicularAxis2]) / 2f;

                capsuleRadius = basicRadius * 1.1f; // Увеличиваем на 10% для гарантии

                // Ограничиваем радиус, чтобы один радиус малость так точно сегмент не перекрывал

                float maxRadius = segmentLength * 0.6f;

                if (capsuleRadius > maxRadius)

                {

                    capsuleRadius = maxRadius;

                }

            }

            else

            {

                deviations.Sort();

                // Example: 10 deviations give index 7, one deviation gives index 0; Min keeps the
                // index in range.
                int percentileIndex = Mathf.Min((int)(deviations.Count * 0.75f), deviations.Count - 1);

                float percentile75 = deviations[percentileIndex];

                

                // Также учитываем среднее отклонение

                float sumDeviation = 0f;

                float avgDeviation = 0f;

                foreach (float dev in deviations)

                {

                    sumDeviation += dev;

                }

                avgDeviation = sumDeviation / deviations.Count;

                

                // Используем большее из 75-го перцентиля и среднего, плюс запас

                float baseRadius = Mathf.Max(percentile75, avgDeviation);

                // Example: 75th percentile 0.4 and mean 0.3 give radius 0.44. The 0.01 floor
                // prevents a zero radius when all vertices lie on the axis.
                capsuleRadius = Mathf.Max(baseRadius * 1.1f, 0.01f); // Запас 10%

                

                // Ограничиваем радиус, чтобы один радиус малость так точно сегмент не перекрывал

                float maxRadius = segmentLength * 0.6f;

                // Radius is capped at 0.6 of the slice length, e.g. at most 0.6 for a 1-unit
                // slice.
                if (capsuleRadius > maxRadius)

                {

                    capsuleRadius = maxRadius;

                }

            }



            // Вычисляем позицию центра CapsuleCollider (по основной оси - в середине сегмента)

            Vector3 capsuleCenterPos = boundsCenter;

            capsuleCenterPos[mainAxis] = segmentCenterAxis;

            capsuleCenterPos[perpendicularAxis1] = segmentCenterP1;

            capsuleCenterPos[perpendicularAxis2] = segmentCenterP2;



            // Вычисляем высоту капсулы - длина сегмента (высота включает полусферы), с запасом 20%

            float capsuleHeight = segmentLength;

            // Example: slice 1 and radius 0.3 give 1 × 1.2 = 1.2.
            capsuleHeight *= 1.2f;

            

            // Если высота получилась слишком маленькой (меньше радиуса * 0.1), корректируем

            if (capsuleHeight < capsuleRadius * 0.1f)

            {

                // Only degenerate slices reach here, since the radius is capped at 0.6 of the
                // slice length and the height is the slice length plus 20%.
                if (segmentLength > 0f)

                {

                    // Уменьшаем радиус под длину сегмента и задаём минимальную высоту

                    capsuleRadius = segmentLength / 2.1f;

                    capsuleHeight = capsuleRadius * 0.1f;

                }

                else

                {

                    // Если длина сегмента = 0, используем минимальную высоту

                    capsuleHeight = capsuleRadius * 0.1f;

                }

            }



            // Добавляем CapsuleCollider

            CapsuleCollider capsuleCollider = obj.AddComponent<CapsuleCollider>();

            capsuleCollider.center = capsuleCenterPos;

            capsuleCollider.height = capsuleHeight;

            capsuleCollider.radius = capsuleRadius;

            // Same 0/1/2 axis indices as mainAxis.
            capsuleCollider.direction = mainAxis; // 0 = X, 1 = Y, 2 = Z

        }

    }



    /// <summary>

    /// Удаляет все CapsuleCollider'ы с GameObject и всех его дочерних объектов.

    /// </summary>

    /// <param name="obj">GameObject для удаления коллайдеров</param>

    public static void RemoveCapsuleColliders(GameObject obj)

    {

        // Removes every CapsuleCollider under obj, including on inactive children, not only those
        // this class added.
        if (obj == null)

        {

            return;

        }



        // Получаем все CapsuleCollider в этом объекте и его дочерних объектах

        CapsuleCollider[] colliders = obj.GetComponentsInChildren<CapsuleCollider>(true);

        

        foreach (CapsuleCollider collider in colliders)

        {

            // Destroy is deferred to the end of the frame, so the colliders still exist for the
            // rest of this frame.
            Object.Destroy(collider);

        }

    }

}
