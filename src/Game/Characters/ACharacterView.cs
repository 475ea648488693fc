/*
 * Abstract base view exposing an inspector-set character type and a string id mapped to a Uid on
 * every read.
 */
using Core.IdMapping;
using Game.Core.Uids;
using UnityEngine;

namespace Game.Characters
{
    public abstract class ACharacterView : MonoBehaviour
    {
        [SerializeField] private string uid;

        [SerializeField] private ECharacterType characterType;

        public Uid Uid => UidMappingService.GetOrCreateUid(uid);

        public ECharacterType CharacterType => characterType;
    }
}
