using UnityEngine;
using Game.Core.Uids;

namespace Game.Weapons.Views
{
    /// <summary>
    /// Базовый интерфейс для всех вьюх оружия
    /// </summary>
    public interface IWeaponView
    {
        Uid Uid { get; }
        /// <summary>
        /// Muzzle is a Transform, so its position follows the view as it moves.
        /// </summary>
        Transform Muzzle { get; }
        void SetActive(bool active);
        void StartVfx();
        void StopVfx();
    }
}
