/*
 * Path segments for ScriptableObject locations. Composite ones add a segment after DB; for
 * example, Interactable is "Databases/Interactables/" and AI is "Databases/AI/".
 */
namespace Game.AI.Residents.SO
{
    public static class SOPath
    {
        public const string DB = "Databases/";
        public const string Installers = "Installers/";
        public const string Content = "Content/";
        public const string Interactable = DB + "Interactables/";
        public const string Spawn = DB + "Spawn/";
        public const string AI = DB + "AI/";

        private const string Core = "Dark Tavern SO/";
        private const string AIPath = "AI/";
        
        public const string Test = "Test/";
    }
}
