/*
 * Serializable record of an interactable object's id, name, description, type, position and
 * interaction radius, set once in the constructor and read through get-only properties.
 */
using System;
using UnityEngine;

namespace Game.Interactables.Data
{
    /// <summary>
    /// Данные интерактивного объекта.
    /// </summary>
    [Serializable]
    public class InteractionData
    {
        /// <summary>
        /// The private fields carry SerializeField so Unity serializes them, while outside code can
        /// only read them.
        /// </summary>
        [SerializeField] private string id;
        [SerializeField] private string name;
        [SerializeField] private string description;
        [SerializeField] private EInteractableType type;
        [SerializeField] private Vector3 position;
        [SerializeField] private float interactionRadius;

        /// <summary>
        /// The teleport station handler uses this Id as the key for its own data lookup.
        /// </summary>
        public string Id => id;
        public string Name => name;
        public string Description => description;
        public EInteractableType Type => type;
        public Vector3 Position => position;
        public float InteractionRadius => interactionRadius;

        public InteractionData(
            string id,
            string name,
            string description,
            EInteractableType type,
            Vector3 position,
            float interactionRadius,
            string[] additionalData = null)
        {
            this.id = id;
            this.name = name;
            this.description = description;
            this.type = type;
            this.position = position;
            this.interactionRadius = interactionRadius;
        }
    }
}
