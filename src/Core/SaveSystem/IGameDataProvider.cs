/*
 * Holds the current GameData and exposes save, load and reset operations on it.
 */
namespace Core.SaveSystem
{
    public interface IGameDataProvider
    {
        public GameData Data { get; }

        void Save();
        void Load();
        void Reset();
    }
}
