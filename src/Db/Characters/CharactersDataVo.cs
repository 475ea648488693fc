/*
 * Serializable character config: a root array of entries, each with an id, a type, health and a
 * move speed.
 */
namespace Db.Characters
{
    using System;
    using Game.Core.Uids;

    [Serializable]
    public class CharactersDataVo
    {
        public CharacterVo[] characters;
    }

    [Serializable]
    public class CharacterVo
    {
        public Uid characterId;
        public ECharacterType characterType;
        public int health;
        public float moveSpeed;
    }
}
