/*
 * Unity component exposing a public Clean method whose body is empty.
 */
using UnityEngine;
using Zenject;
using Game.Placeables;

namespace Game.Weapons.Capabilities
{
    public sealed class CleanableCapability : MonoBehaviour
    {
        public void Clean()
        {
        }
    }
}
