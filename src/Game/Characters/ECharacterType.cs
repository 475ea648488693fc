/*
 * Character kinds with None first, so the default value 0 means None.
 */
namespace Game.Characters
{
    public enum ECharacterType
    {
        None,
        Player,
        Villager,
        Warrior,
        Prince,
        Lilith
    }
}
