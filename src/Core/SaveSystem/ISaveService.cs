/*
 * Save, Load and Delete take no key or path, so each implementation handles a single GameData
 * slot.
 */
namespace Core.SaveSystem
{
    public interface ISaveService
    {
        void Save(GameData data);
        GameData Load();
        void Delete();
    }
}
