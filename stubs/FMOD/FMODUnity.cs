// Stand-in for FMOD's Unity integration (namespace FMODUnity): EventReference, RuntimeManager, RuntimeUtils.
// Nothing plays. Stand-in only: RuntimeManager.PlayedOneShots records each one-shot (path and position) and
// RuntimeManager.CreatedInstances each instance made, for tests.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull && string.IsNullOrEmpty(Path);

        public static EventReference Find(string path) => new EventReference { Path = path };

        public override string ToString() => string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
    }

    public static class RuntimeManager
    {
        public readonly record struct OneShot(string Path, Vector3 Position);

        /// <summary>Stand-in: every one-shot played, in order.</summary>
        public static readonly List<OneShot> PlayedOneShots = new List<OneShot>();

        /// <summary>Stand-in: every event instance created, in order.</summary>
        public static readonly List<EventInstance> CreatedInstances = new List<EventInstance>();

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default) =>
            PlayOneShot(eventReference.ToString(), position);

        public static void PlayOneShot(string path, Vector3 position = default) =>
            PlayedOneShots.Add(new OneShot(path, position));

        public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(eventReference.ToString());

        /// <summary>
        /// Any path, null or empty included, gives a valid instance here; FMOD's RuntimeManager
        /// looks the event up first and throws EventNotFoundException when it is missing.
        /// </summary>
        public static EventInstance CreateInstance(string path)
        {
            var instance = new EventInstance(path);
            CreatedInstances.Add(instance);
            return instance;
        }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vector) => new VECTOR { x = vector.x, y = vector.y, z = vector.z };

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform) => new ATTRIBUTES_3D
        {
            position = transform.position.ToFMODVector(),
            forward = transform.forward.ToFMODVector(),
            up = transform.up.ToFMODVector()
        };

        public static ATTRIBUTES_3D To3DAttributes(this GameObject gameObject) => gameObject.transform.To3DAttributes();
    }
}
