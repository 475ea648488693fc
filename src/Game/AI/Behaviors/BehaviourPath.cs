/*
 * Path prefixes built from AppName; for example, Actions is "TM/Act/" and Conditions is
 * "TM/Cond/".
 */
namespace Game.AI.Behaviors
{
    public static class BehaviourPath
    {
        private const string AppName = "TM/";
        public const string Actions = AppName + "Act/";
        public const string Conditions = AppName + "Cond/";
    }
}
