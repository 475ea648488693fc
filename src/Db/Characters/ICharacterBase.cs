/*
 * Character record lookup by Uid or in bulk, plus a player/NPC type enum.
 */
using Game.Core.Uids;

namespace Db.Characters
{
    /// <summary>
    /// Differs from Game.Characters.ECharacterType, which has other members.
    /// </summary>
    public enum ECharacterType
    {
        Player,
        Npc,
    }

    public interface ICharacterBase
    {
        CharacterVo GetCharacter(Uid characterId);
        CharacterVo[] GetAll();
    }
}
