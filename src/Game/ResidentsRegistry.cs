/*
 * Maps each resident's GameObject to its IResident. Residents register themselves through AddMe,
 * and lookups by GameObject throw when the key is absent.
 */
using System;
using System.Collections.Generic;
using Game.Characters.Interfaces;
using UnityEngine;

namespace Game
{
    public sealed class ResidentsRegistry : MonoBehaviour
    {
        private readonly Dictionary<GameObject, IResident> _residents = new Dictionary<GameObject, IResident>();

        public IResident GetResidentById(GameObject residentGo)
        {
            if (!_residents.TryGetValue(residentGo, out var resident))
            {
                throw new NullReferenceException("Resident with Go " + residentGo.name + " not found");
            }

            return resident;
        }

        public void AddMe(IResident resident)
        {
            // Dictionary.Add throws ArgumentException when the same Go is registered twice.
            _residents.Add(resident.Go, resident);
        }
    }
}
