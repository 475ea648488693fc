/*
 * Scatters random prefab instances with physics around a start point, then gathers them under one
 * root object. StartSpawn clears earlier results and runs a coroutine that instantiates up to
 * spawnCount objects at random points in a horizontal disc, gives each capsule colliders through
 * CapsuleColliderGenerator and a continuous-collision Rigidbody, and records it.
 * StopAndPrepareForBake ends spawning, waits half a second, strips Rigidbodies and capsule
 * colliders, reparents the survivors under a new root and can merge their meshes. That root is
 * then exposed through BakeRootInstance with IsReadyForBake set, and ClearSpawnedObjectsImmediate
 * destroys both the tracked objects and any finished root.
 */
using UnityEngine;

using UnityEngine.Rendering;

using System.Collections;

using System.Collections.Generic;



/// <summary>

/// PhysicsScatter, адаптированный для игры (runtime):

/// - спавнит объекты с Rigidbody;

/// - после остановки анимации "замораживает" объекты в сцене;

/// - готовый рут можно запечь в префаб в редакторе.

/// </summary>

public class PhysicsScatterRuntime : MonoBehaviour

{

    /// <summary>
    /// Required, because SpawnRoutine exits without spawning when this is null.
    /// </summary>
    public Transform startPoint;



    [Header("Spawn settings (runtime)")]

    public List<GameObject> prefabs = new List<GameObject>();

    /// <summary>
    /// Horizontal radius of the disc around startPoint in which objects appear.
    /// </summary>
    public float radius = 5f;

    public int spawnCount = 100;

    /// <summary>
    /// Seconds between spawns. For example, 100 objects at 0.1 s take about 10 s.
    /// </summary>
    public float spawnInterval = 0.1f;



    [Header("Bake settings (runtime)")]

    public bool combineMeshes = false;



    /// <summary>
    /// Objects from the current run only. The list is cleared once they move under the bake root.
    /// </summary>
    private List<GameObject> spawnedObjects = new List<GameObject>();

    private Coroutine spawnCoroutine;



    // Отсюда потом забираешь этот рутовый объект и делаешь из него префаб в редакторе

    private bool preparedForBake = false;

    private GameObject bakeRootInstance;



    public bool IsReadyForBake => preparedForBake;

    public GameObject BakeRootInstance => bakeRootInstance;

    /// <summary>
    /// Together with spawnHeightOffsetMax, this gives the random vertical offset above startPoint.
    /// </summary>
    public float spawnHeightOffsetMin = 0.1f;

    public float spawnHeightOffsetMax = 0.5f;



    /// <summary>
    /// The bake root is named "Generated_" plus this value.
    /// </summary>
    public string prefabName = "GeneratedPrefab";

    public bool createColliders = true;



    // 1) Спавн с физикой

    public void StartSpawn()

    {

        // Clearing first also destroys any earlier bake root, so each run starts empty.
        ClearSpawnedObjectsImmediate();

        preparedForBake = false;

        bakeRootInstance = null;



        // Stopping the previous coroutine keeps two spawn loops from running at once.
        if (spawnCoroutine != null)

            StopCoroutine(spawnCoroutine);



        spawnCoroutine = StartCoroutine(SpawnRoutine());

    }



    // 2) Остановить физику и подготовить объекты к запеканию

    public void StopAndPrepareForBake()

    {

        if (spawnCoroutine != null)

        {

            StopCoroutine(spawnCoroutine);

            spawnCoroutine = null;

        }



        // This coroutine handle is not stored, so StartSpawn does not stop it.
        StartCoroutine(PrepareForBakeRoutine());

    }



    // Очистка в рантайме (без EditorApplication)

    public void ClearSpawnedObjectsImmediate()

    {

        if (spawnedObjects != null)

        {

            // Destroy is deferred to the end of the frame, so the objects still exist until then.
            for (int i = spawnedObjects.Count - 1; i >= 0; i--)

            {

                GameObject obj = spawnedObjects[i];

                // Unity's overloaded null check also skips objects already destroyed elsewhere.
                if (obj != null)

                    Destroy(obj);

            }

            spawnedObjects.Clear();

        }



        if (bakeRootInstance != null)

        {

            Destroy(bakeRootInstance);

            bakeRootInstance = null;

        }



        preparedForBake = false;

    }



    #region Внутренняя логика



    #region Mesh Colliders



    /// <summary>
    /// Targets the object itself if it has both mesh components, otherwise only its direct
    /// children.
    /// </summary>
    void AddMeshColliders(GameObject obj)

    {

        if (!createColliders)

            return;



        MeshFilter mf = obj.GetComponent<MeshFilter>();

        MeshRenderer mr = obj.GetComponent<MeshRenderer>();

        

        // Both components are needed because the generator's signature takes both.
        if (mf != null && mr != null)

        {

            // Если компонент находится на самом объекте, добавляем коллайдеры напрямую

            CapsuleColliderGenerator.AddCapsuleColliders(obj, mf, mr);

        }

        else

        {

            // Иначе ищем в дочерних объектах и добавляем коллайдеры туда

            foreach (Transform child in obj.transform)

            {

                MeshFilter childMf = child.GetComponent<MeshFilter>();

                MeshRenderer childMr = child.GetComponent<MeshRenderer>();

                if (childMf != null && childMr != null)

                {

                    CapsuleColliderGenerator.AddCapsuleColliders(child.gameObject, childMf, childMr);

                }

            }

        }

    }



    #endregion



    IEnumerator SpawnRoutine()

    {

        if (prefabs == null || prefabs.Count == 0 || startPoint == null)

            yield break;



        int spawned = 0;

        while (spawned < spawnCount)

        {

            GameObject prefab = prefabs[Random.Range(0, prefabs.Count)];

            // A null prefab entry costs one frame and does not count toward spawnCount.
            if (prefab == null)

            {

                yield return null;

                continue;

            }



            // Circle x and y map to world x and z. For example, radius 5 and a sample of (0.2,
            // -0.6) give offsets (1, -3).
            Vector2 circlePos = Random.insideUnitCircle * radius;

            Vector3 spawnPos = new Vector3(

                startPoint.position.x + circlePos.x,

                startPoint.position.y + Random.Range(spawnHeightOffsetMin, spawnHeightOffsetMax),

                startPoint.position.z + circlePos.y

            );



            Quaternion randomRotation = Random.rotation;

            GameObject gameObject = Instantiate(prefab, spawnPos, randomRotation);

            gameObject.name = prefab.name + "_scattered";



            AddMeshColliders(gameObject);



            Rigidbody rigidbody = gameObject.GetComponent<Rigidbody>();

            // A Rigidbody already on the prefab is reused instead of adding a second one.
            if (rigidbody == null)

                rigidbody = gameObject.AddComponent<Rigidbody>();



            // Continuous detection lets fast-falling objects hit colliders instead of passing
            // through them.
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;



            spawnedObjects.Add(gameObject);

            spawned++;



            yield return new WaitForSeconds(spawnInterval);



        }

    }



    /// <summary>

    /// Ждёт, пока объекты "упадут", затем удаляет с них Rigidbody,

    /// объединяет их под одним рутом и оставляет в сцене.

    /// Готовый рут забирай из bakeRootInstance.

    /// </summary>

    IEnumerator PrepareForBakeRoutine()

    {

        // Даём физике устаканиться

        yield return new WaitForSeconds(0.5f);



        // Отключаем физику и удаляем коллайдеры

        for (int i = 0; i < spawnedObjects.Count; i++)

        {

            // Destroyed entries are skipped in both loops.
            GameObject obj = spawnedObjects[i];

            if (obj == null) continue;



            Rigidbody rb = obj.GetComponent<Rigidbody>();

            if (rb != null)

            {

                // Removal is deferred, so the bodies are gone only after this frame ends.
                DestroyImmediateOrDestroy(rb);

            }

            

            // Удаляем коллайдеры, если они были созданы

            CapsuleColliderGenerator.RemoveCapsuleColliders(obj);

        }



        GameObject root = new GameObject("Generated_" + prefabName);



        for (int i = spawnedObjects.Count - 1; i >= 0; i--)

        {

            GameObject obj = spawnedObjects[i];

            if (obj == null) continue;



            // worldPositionStays true keeps each object where the physics left it.
            obj.transform.SetParent(root.transform, true);

        }



        if (combineMeshes)

        {

            CombineChildrenMeshes(root);

        }



        // Set only after reparenting and the optional merge are done, so IsReadyForBake never
        // reports a half-built root.
        bakeRootInstance = root;

        preparedForBake = true;

        // After this, the objects are destroyed only through the root in
        // ClearSpawnedObjectsImmediate.
        spawnedObjects.Clear();



        yield break;

    }



    void CombineChildrenMeshes(GameObject parent)

    {

        // Found before the combined object exists, so it never merges into itself.
        MeshFilter[] meshFilters = parent.GetComponentsInChildren<MeshFilter>();

        MeshRenderer[] meshRenderers = parent.GetComponentsInChildren<MeshRenderer>();



        if (meshFilters == null || meshFilters.Length == 0)

            return;



        List<CombineInstance> combine = new List<CombineInstance>();



        foreach (MeshFilter mf in meshFilters)

        {

            if (mf == null || mf.sharedMesh == null)

                continue;



            CombineInstance ci = new CombineInstance();

            ci.mesh = mf.sharedMesh;

            // Maps each mesh into the parent's local space, so the combined mesh keeps every
            // piece's placement.
            ci.transform = parent.transform.worldToLocalMatrix * mf.transform.localToWorldMatrix;

            combine.Add(ci);

        }



        GameObject combinedObj = new GameObject(parent.name + "_combined");

        // An identity local transform makes the combined mesh coordinates line up with the parent
        // space used above.
        combinedObj.transform.SetParent(parent.transform, false);

        combinedObj.transform.localPosition = Vector3.zero;

        combinedObj.transform.localRotation = Quaternion.identity;

        combinedObj.transform.localScale = Vector3.one;



        Mesh combinedMesh = new Mesh();

        // 32-bit indices allow more than 65535 vertices in the merged mesh.
        combinedMesh.indexFormat = IndexFormat.UInt32;

        // Submeshes merge into one, so the result can carry only one material.
        combinedMesh.CombineMeshes(combine.ToArray(), true, true);



        MeshFilter combinedMF = combinedObj.AddComponent<MeshFilter>();

        combinedMF.sharedMesh = combinedMesh;



        MeshRenderer combinedMR = combinedObj.AddComponent<MeshRenderer>();



        // The first non-null material found is applied to the whole merged mesh.
        Material firstMaterial = null;

        foreach (var mr in meshRenderers)

        {

            if (mr == null) continue;

            if (mr.sharedMaterial != null)

            {

                firstMaterial = mr.sharedMaterial;

                break;

            }

        }



        if (firstMaterial != null)

        {

            combinedMR.sharedMaterial = firstMaterial;

        }



        // Children are collected first so the transform is not modified while it is being
        // enumerated.
        List<GameObject> toDestroy = new List<GameObject>();

        foreach (Transform child in parent.transform)

        {

            if (child.gameObject == combinedObj)

                continue;

            toDestroy.Add(child.gameObject);

        }



        foreach (GameObject go in toDestroy)

        {

            Object.Destroy(go);

        }

    }



    private void DestroyImmediateOrDestroy(Object o)

    {

        // В рантайм‑сборке Editor‑MenuItem не работает,

        // поэтому просто вызываем Destroy.

        Object.Destroy(o);

    }



    #endregion

}
