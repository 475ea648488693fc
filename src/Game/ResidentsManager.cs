/*
 * Declares a Unity component type that adds no fields or methods to MonoBehaviour.
 */
using Cysharp.Threading.Tasks;
using Game.Characters;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Zenject;
using UnityEngine;

namespace Game
{
    public sealed class ResidentsManager : MonoBehaviour
    {
    }
}
