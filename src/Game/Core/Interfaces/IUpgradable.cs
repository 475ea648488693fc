/*
 * Exposes a current and a maximum level, plus a step that raises it.
 */
namespace Game.Core.Interfaces
{
    public interface IUpgradable
    {
        int Level { get; }
        int MaxLevel { get; }
        
        void Upgrade();
    }
}
