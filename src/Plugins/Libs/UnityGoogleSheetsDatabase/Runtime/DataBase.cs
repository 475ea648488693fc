using UnityEngine;

namespace Plugins.Libs.UnityGoogleSheetsDatabase.Runtime
{
    /// <summary>
    /// A config asset: its rows live in data, and ConfigName names the sheet they come from.
    /// </summary>
    public abstract class DataBase<T> : ScriptableObject
    {
        public T data;

        public virtual string ConfigName => GetType().Name;
    }
}
