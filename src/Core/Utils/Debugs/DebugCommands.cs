using UnityEngine;

namespace Core.Utils.Debugs
{
    /// <summary>
    /// Scene object that GameInstaller binds from the hierarchy; nothing calls a member of it.
    /// </summary>
    public class DebugCommands : MonoBehaviour
    {
    }
}
