using UnityEngine;

namespace Game.Weapons.Views
{
    /// <summary>
    /// Специализированный интерфейс для вакуум-оружия с поддержкой 2 VFX эффектов
    /// </summary>
    public interface IVacuumWeaponView
    {
        LayerMask Vfx2RaycastMask { get; }
        
        /// <summary>
        /// vfx2Position goes with vfx2Active and gives the second effect its own position.
        /// </summary>
        void UpdateVacuumVfx(float ramp01, Vector3 muzzlePosition, Vector3 endPosition, bool vfx2Active, Vector3 vfx2Position);
    }
}
