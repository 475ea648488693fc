namespace Core.SaveSystem.Impls
{
    /// <summary>
    /// Loads the save as soon as it is built, so services may read Data from their constructors.
    /// </summary>
    public class GameDataProvider : IGameDataProvider
    {
        private readonly ISaveService _saveService;

        public GameData Data { get; private set; }

        public GameDataProvider(ISaveService saveService)
        {
            _saveService = saveService;
            Load();
        }

        public void Save()
        {
            _saveService.Save(Data);
        }

        public void Load()
        {
            Data = _saveService.Load();
        }

        /// <summary>
        /// Deletes the save file and starts over from a new GameData.
        /// </summary>
        public void Reset()
        {
            _saveService.Delete();
            Data = new GameData();
        }
    }
}
