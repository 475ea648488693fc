/*
 * Starts a conversation with the speaker whose custom id is given in the interaction data. It
 * returns the dialog service's bool result as an already completed task.
 */
using System.Threading.Tasks;
using Core.IdMapping;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.Dialogs.Application;
using Game.Interactables.Data;
using UnityEngine;

namespace Game.Interactables.Handlers
{
    public sealed class TalkInteractionHandler : IInteractionHandler
    {
        private readonly IDialogService _dialogService;

        public EInteractableType HandledType => EInteractableType.Talk;

        public TalkInteractionHandler(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        /// <summary>
        /// Runs synchronously. Null data or a blank Id gives false without calling the dialog
        /// service; otherwise the Id is mapped to a Uid and the next dialog for that speaker is
        /// started.
        /// </summary>
        public Task<bool> HandleInteraction(InteractionData interactionData, ICharacter character, IInteractable source)
        {
            if (interactionData == null)
                return Task.FromResult(false);

            // Для talk interactable: interactionData.Id = customId NPC (строка)
            if (string.IsNullOrWhiteSpace(interactionData.Id))
            {
                Debug.LogWarning("[TalkInteractionHandler] interactionData.Id пустой (нужен customId NPC)");
                return Task.FromResult(false);
            }

            var speakerUid = UidMappingService.GetOrCreateUid(interactionData.Id);
            var ok = _dialogService.StartNextDialogForSpeaker(speakerUid);
            return Task.FromResult(ok);
        }
    }
}
