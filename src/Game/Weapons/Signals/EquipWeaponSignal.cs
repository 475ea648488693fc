using Game.Core.Uids;

namespace Game.Weapons.Signals
{
    /// <summary>
    /// Sinal que solicita equipar a arma com o Id e o Level informados.
    /// </summary>
    public record EquipWeaponSignal(Uid Id, int Level);
}
