/*
 * Reads character entries from the config named CharacterData and calls Initialize before each
 * access. GetCharacter returns the first entry with a matching id, or null.
 */
namespace Db.Characters.Impls;

using Db.Utils;
using System.Linq;
using Game.Core.Uids;

public class CharacterBase : ARemoteBase<CharactersDataVo>, ICharacterBase
{
    protected override string AssetName => "CharacterData";

    public CharacterVo GetCharacter(Uid characterId)
    {
        Initialize();
        return Data.characters.FirstOrDefault(c => c.characterId == characterId);
    }

    public CharacterVo[] GetAll()
    {
        Initialize();
        return Data.characters;
    }

    protected override string GetRemoteJson() => string.Empty;
}
