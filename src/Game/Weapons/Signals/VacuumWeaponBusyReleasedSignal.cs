/*
 * Carries no data; receivers learn only that the signal fired.
 */
namespace Game.Weapons.Signals
{
    public record VacuumWeaponBusyReleasedSignal();
}
