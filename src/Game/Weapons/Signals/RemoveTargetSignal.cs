/*
 * Immutable message carrying only the Uid of the target to remove.
 */
using Game.Core.Uids;

namespace Game.Weapons.Signals
{
    public record RemoveTargetSignal(Uid Id);
}
