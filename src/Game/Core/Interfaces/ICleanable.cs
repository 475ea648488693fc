/*
 * Models an interactable that accumulates one DirtType over time and can be cleaned.
 * UpdateDirtLevel takes a frame delta, and DirtLevel is a ReactiveProperty so observers see each
 * change.
 */
using Game.Interactables;
using UniRx;

namespace Game.Core.Interfaces
{
    public interface ICleanable : IInteractable
    {
        ReactiveProperty<float> DirtLevel { get; }
        float MaxDirtLevel { get; }
        float DirtAccumulationRate { get; }
        DirtType DirtType { get; }

        float Clean(float cleaningPower);
        void AddDirt(float amount);
        void UpdateDirtLevel(float deltaTime);
        bool NeedsCleaning();
    }

    public enum DirtType
    {
        Dust, Liquid, Food, Blood, Slime, Ash, Mud, Mold, Rust, Ectoplasm
    }
}
