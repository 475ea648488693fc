/*
 * Makes an interactable of type Talk whose hint always reads "Talk to" plus its name, ignoring any
 * description.
 */
namespace Game.Interactables.Impls
{
    public sealed class NpcDialogInteractable : ABaseInteractable
    {
        protected override void Awake()
        {
            base.Awake();
            InteractableType = EInteractableType.Talk;
        }

        public override string GetInteractionHint()
        {
            return $"Talk to {Name}";
        }
    }
}
