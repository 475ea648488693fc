/*
 * Holds the top-level GameState and game clock as reactive properties so listeners see changes.
 * The methods drive state transitions, saving and loading.
 */
using UniRx;

namespace Game.Core.Interfaces
{
    public enum GameState
    {
        MainMenu,
        Loading,
        Playing,
        Paused,
        Inventory,
        Dialog,
        Quest,
        GameOver
    }

    public interface IGameManager
    {
        ReactiveProperty<GameState> CurrentGameState { get; }
        ReactiveProperty<float> GameTime { get; }
        
        void StartGame();
        void PauseGame();
        void ResumeGame();
        void EndGame();
        void SaveGame();
        void LoadGame();
    }
}
