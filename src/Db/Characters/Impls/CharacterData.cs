/*
 * Asset type for the character config, created from the Databases menu and identified as
 * CharacterData.
 */
namespace Db.Characters.Impls;

using UnityEngine;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;

[CreateAssetMenu(menuName = "Databases/CharacterData", fileName = "CharacterData")]
public class CharacterData : DataBase<CharactersDataVo>
{
    public override string ConfigName => "CharacterData";
}
