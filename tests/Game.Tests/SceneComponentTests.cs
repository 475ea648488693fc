/*
 * Attaches standalone components to new GameObjects, or uses scene objects such as G_Rat, then
 * steps the game with play.Do and checks the per-frame effects. The tests cover camera zoom, light
 * flicker, the foliage shader globals, a label facing the camera, the rat crawler, the physics
 * scatter and bake tool, footstep audio through an FMOD event instance, and the currency debugger.
 * Assertions read transforms, shader globals, FMOD playback state recorded each late update, and
 * the UI dump.
 */
using System.Collections.Generic;
using System.Linq;
using Core.IdMapping;
using Core.Utils;
using Elsalio;
using FMOD.Studio;
using FMODUnity;
using Game.Characters;
using Game.Inventory.Debug;
using Game.Weapons.Capabilities;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class SceneComponentTests
    {
        [Fact]
        public void CameraZoom_ScrollBringsTheCameraCloser()
        {
            using var play = new Play();
            var target = new GameObject("ZoomTarget").transform;
            target.position = new Vector3(0f, 0f, 20f);
            var cam = new GameObject("ZoomCamera").AddComponent<Camera>();
            var zoom = cam.gameObject.AddComponent<CameraZoom>();
            zoom.target = target;
            zoom.cam = cam;

            play.Do("1");
            // After one step the camera stands 5 from the target.
            Assert.Equal(5f, Vector3.Distance(cam.transform.position, target.position), 3);
            play.Do("scroll 1");
            // One scroll moves it 100/60 closer: 5 − 1.667 ≈ 3.333.
            Assert.Equal(5f - 100f / 60f, Vector3.Distance(cam.transform.position, target.position), 3);
        }

        [Fact]
        public void LightFlicker_StaysWithinAmplitudeAsARunningAverage()
        {
            using var play = new Play();
            var light = new GameObject("Lantern").AddComponent<Light>();
            light.intensity = 2f;
            var flicker = light.gameObject.AddComponent<LightFlickerEffect>();
            // Amplitude 0.2 on a base intensity of 2 bounds every value to 1.6–2.4. Smoothing 5 is
            // the averaging window that the check below relies on.
            flicker.amplitude = 0.2f;
            flicker.smoothing = 5;

            var values = new List<float>();
            for (var i = 0; i < 60; i++)
            {
                play.Do("1");
                values.Add(light.intensity);
            }

            Assert.All(values, v => Assert.InRange(v, 1.6f, 2.4f));
            // More than 30 distinct values in 60 steps shows that the light really varies.
            Assert.True(values.Distinct().Count() > 30);
            // Once the window is full, one new sample of five moves the average by at most 0.8 / 5.
            Assert.All(values.Skip(5).Zip(values.Skip(4)), p => Assert.InRange(p.First - p.Second, -0.161f, 0.161f));
        }

        [Fact]
        public void FoliageInteractor_SetsTheShaderGlobalsFromItsActor()
        {
            using var play = new Play();
            var actor = new GameObject("FoliageActor").AddComponent<FoliageInteractor>();
            actor.transform.position = new Vector3(1f, 2f, 3f);
            actor.interactRadius = 3f;
            actor.interactStrength = 50f;

            // One step is enough for the globals to take the actor's fields.
            play.Do("1");

            Assert.Equal(50f, Shader.GetGlobalFloat("_InteractionStrength"));
            Assert.Equal(3f, Shader.GetGlobalFloat("_InteractionRadius"));
            // The position global carries w = 0.
            Assert.Equal(new Vector4(1f, 2f, 3f, 0f), Shader.GetGlobalVector("_ActorPosition"));
        }

        [Fact]
        public void UiLookAtView_TurnsTowardTheCamera()
        {
            using var play = new Play();
            var label = new GameObject("Label").AddComponent<UiLookAtView>();
            label.transform.position = new Vector3(5f, 1f, 0f);

            play.Do("1");

            // The camera is at the origin side (-x): yaw 270, no tilt.
            Assert.Equal(270f, label.transform.eulerAngles.y, 1);
            // A target at the same height gives no tilt.
            Assert.Equal(0f, label.transform.eulerAngles.x, 1);
        }

        [Fact]
        public void Crawler_WandersOnTheGroundMovesItsLegsAndStopsWhileSucked()
        {
            using var play = new Play();
            var rat = GameObject.Find("G_Rat");
            var movement = rat.GetComponent<SurfaceCrawlerMovement>();
            var legs = rat.transform.Find("FrontLegs");
            var start = rat.transform.position;

            play.Do("120");
            // Wandering must move the rat more than 0.1 in 120 steps while it keeps the ground
            // height of -199.98.
            Assert.True(Vector3.Distance(start, rat.transform.position) > 0.1f);
            Assert.Equal(-199.98f, rat.transform.position.y, 2);
            Assert.True(movement.CurrentSpeed > 0f);
            Assert.NotEqual(Quaternion.identity, legs.localRotation);

            // Starts suction directly. After 60 steps to settle, another 60 must leave the
            // position unchanged, the speed at 0 and the legs back at rest.
            rat.GetComponent<SuckableCapability>().OnSuctionStart();
            play.Do("60");
            var held = rat.transform.position;
            play.Do("60");
            Assert.Equal(held, rat.transform.position);
            Assert.Equal(0f, movement.CurrentSpeed);
            Assert.Equal(Quaternion.identity, legs.localRotation);
        }

        [Fact]
        public void Crawler_StaysOnAShelfAboveTheFloor()
        {
            using var play = new Play();
            var rat = GameObject.Find("G_Rat");
            var shelf = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // A box 0.5 thick, centred 0.25 above the rat, has its top 0.5 above the rat, and the
            // rat is lifted to that top.
            shelf.transform.position = rat.transform.position + new Vector3(0f, 0.25f, 0f);
            shelf.transform.localScale = new Vector3(4f, 0.5f, 4f);
            rat.transform.position += new Vector3(0f, 0.5f, 0f);

            play.Do("120");
            // The rat keeps -199.98 + 0.5 = -199.48 instead of dropping to the floor.
            Assert.Equal(-199.48f, rat.transform.position.y, 2);
        }

        [Fact]
        public void PhysicsScatter_SpawnsWithCapsulesBakesIntoARootAndClears()
        {
            using var play = new Play();
            // A thin upright rod: one capsule along Y.
            var rod = new GameObject("Rod");
            rod.transform.position = new Vector3(50f, 0f, 50f);
            // The 8 corners of a 0.04 × 1 × 0.04 box, centred on the origin.
            var mesh = new Mesh
            {
                vertices = new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.SelectMany(y => new[] { -1, 1 }.Select(z => new Vector3(x * 0.02f, y * 0.5f, z * 0.02f)))).ToArray(),
            };
            rod.AddComponent<MeshFilter>().sharedMesh = mesh;
            rod.AddComponent<MeshRenderer>();
            var scatter = new GameObject("Scatter").AddComponent<PhysicsScatterRuntime>();
            scatter.startPoint = scatter.transform;
            scatter.prefabs.Add(rod);
            scatter.spawnCount = 3;
            scatter.prefabName = "Rods";

            scatter.StartSpawn();
            play.Do("30");
            var spawned = Object.FindObjectsByType<MeshFilter>(FindObjectsSortMode.None).Where(f => f.name == "Rod_scattered").ToList();
            Assert.Equal(3, spawned.Count);
            Assert.All(spawned, f => Assert.NotNull(f.GetComponent<Rigidbody>()));
            // The rod gets one capsule along Y (direction 1), as tall as its length of 1 times
            // 1.2.
            var capsule = Assert.Single(spawned[0].GetComponents<CapsuleCollider>());
            Assert.Equal(1, capsule.direction);
            Assert.Equal(0.0311f, capsule.radius, 3);
            Assert.Equal(1f * 1.2f, capsule.height, 4);
            // A thick but straight block is not bent, so it also gets a single capsule.
            var block = new GameObject("Block");
            // Scaling x and z by 10 makes a 0.4 × 1 × 0.4 block.
            block.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = mesh.vertices.Select(v => new Vector3(v.x * 10f, v.y, v.z * 10f)).ToArray() };
            CapsuleColliderGenerator.AddCapsuleColliders(block, block.GetComponent<MeshFilter>(), block.AddComponent<MeshRenderer>());
            Assert.Single(block.GetComponents<CapsuleCollider>());

            // After stopping and 40 steps, the rods are parented under Generated_Rods with their
            // rigidbodies and capsules removed.
            scatter.StopAndPrepareForBake();
            play.Do("40");
            var root = scatter.BakeRootInstance;
            Assert.True(scatter.IsReadyForBake);
            Assert.Equal("Generated_Rods", root.name);
            Assert.Equal(3, root.transform.childCount);
            Assert.Empty(root.GetComponentsInChildren<Rigidbody>());
            Assert.Empty(root.GetComponentsInChildren<CapsuleCollider>());

            // A second run that combines the meshes replaces the previous bake root.
            scatter.combineMeshes = true;
            scatter.StartSpawn();
            play.Do("30");
            scatter.StopAndPrepareForBake();
            play.Do("40");
            // Unity's overloaded == is true for a destroyed object, so it detects that the old
            // root is gone.
            Assert.True(root == null);
            var combined = Assert.Single(scatter.BakeRootInstance.GetComponentsInChildren<MeshFilter>());
            Assert.Equal("Generated_Rods_combined", combined.name);
            // Three rods of 8 vertices each give 24 vertices in the one combined mesh.
            Assert.Equal(24, combined.sharedMesh.vertexCount);

            root = scatter.BakeRootInstance;
            // Clearing destroys the bake root and resets the BakeRootInstance reference.
            scatter.ClearSpawnedObjectsImmediate();
            play.Do("1");
            Assert.True(root == null);
            Assert.Null(scatter.BakeRootInstance);
        }

        [Fact]
        public void Footsteps_PlayWhileWalkingWithTheSprintParameterAndStopStanding()
        {
            using var play = new Play();
            // The last instance created for the footsteps event path is the one the player uses.
            var footsteps = RuntimeManager.CreatedInstances.Last(i => i.Path == "event:/Player/Footsteps");
            var frames = new List<(PLAYBACK_STATE State, float Speed)>();
            // Records the event's playback state and its MoveSpeed parameter once per late update,
            // so the list indices follow the steps.
            EngineLoop.OnLateUpdate += () =>
            {
                footsteps.getPlaybackState(out var state);
                footsteps.getParameterByName("MoveSpeed", out var speed);
                frames.Add((state, speed));
            };

            // Walks 30 steps, sprints 10 with Shift, then stands 30.
            play.Do("axis Vertical 1 30", "hold LeftShift W 10", "30");

            // Walking plays at MoveSpeed 0 and sprinting raises it to 1. Standing still at the end
            // has stopped the event.
            Assert.Equal((PLAYBACK_STATE.PLAYING, 0f), frames[29]);
            Assert.Equal((PLAYBACK_STATE.PLAYING, 1f), frames[40]);
            Assert.Equal(PLAYBACK_STATE.STOPPED, frames[^1].State);

            // Opening a blocking window mid-walk stops them too.
            play.Do("axis Vertical 1 10", "press I", "10");
            Assert.Equal(PLAYBACK_STATE.PLAYING, frames[^12].State);
            Assert.Equal(PLAYBACK_STATE.STOPPED, frames[^1].State);
        }

        [Fact]
        public void CurrencyDebugger_ListsAddsToWalletAndInventoryAndLogs()
        {
            using var play = new Play();
            var debugger = Object.FindFirstObjectByType<InventoryCurrencyDebugger>();
            var log = new List<string>();
            // Collects every log line so the debugger's output can be searched afterwards.
            Debug.Logged += (_, text) => log.Add(text);

            debugger.LoadAvailableCurrencies();
            // The loaded list includes the tomato currency.
            Assert.Contains(debugger.AvailableCurrencies, c => c.currencyName == "Tomato");

            debugger.AddCurrencyToInventory(UidMappingService.GetOrCreateUid("C_Money"), 10);
            debugger.AddCurrencyToInventory(UidMappingService.GetOrCreateUid("C_Tomato"), 3);
            debugger.ShowInventoryInfo();

            // The 10 money goes to the wallet: 100 + 10 = 110.
            Assert.Contains("balance-amount \"110\"", play.Do("1", "ui"));
            // The info log lists the 3 tomatoes added to the inventory.
            Assert.Contains(log, line => line.EndsWith(": 3 x Tomato"));
        }
    }
}
