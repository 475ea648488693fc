/*
 * Declares a parameterless Equip and Unequip pair for equippable objects.
 */
namespace Game.Core.Interfaces
{
    public interface IEquippable
    {
        void Equip();
        void Unequip();
    }
}
