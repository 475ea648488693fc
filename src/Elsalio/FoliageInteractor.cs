/*
 * Each frame publishes this object's position and its inspector-set radius and strength as global
 * shader properties, so any shader reading those names sees them.
 */
using UnityEngine;

namespace Elsalio
{
    public class FoliageInteractor : MonoBehaviour
    {
        [Range(0, 10)]
        public float interactRadius = 2f;
        [Range(0, 200)]
        public float interactStrength = 10f;

        /// <summary>
        /// Runs every frame, so inspector changes apply at once; with several instances, the last
        /// one to update wins.
        /// </summary>
        private void Update()
        {
            Shader.SetGlobalFloat("_InteractionStrength", interactStrength);
            Shader.SetGlobalFloat("_InteractionRadius", interactRadius);
            Shader.SetGlobalVector("_ActorPosition", transform.position);
        }
    }
}
