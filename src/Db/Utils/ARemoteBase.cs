/*
 * Base for config lookups that each load one asset named by AssetName. Initialize loads once per
 * instance into the static Data, which is shared by all instances with the same TData. It then
 * runs OnDataLoaded, sets _isLoaded and fires OnLoaded.
 */
using System;
using UniRx;
using UnityEngine;
using Zenject;
using Db.Assets;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;

namespace Db.Utils
{
    public abstract class ARemoteBase<TData>: IRemoteBase, IRemoteBaseObservable, IInitializable
    {
        public const string ASSET_PATH = "Configs/";
        
        protected abstract string AssetName { get; }

        private readonly ReactiveCommand _onLoadedCommand = new();
        private bool _isLoaded;

        public static TData Data { get; private set; }
        
        /// <summary>
        /// Once loading is done, subscribers get one immediate value instead of waiting on a
        /// command that has already fired.
        /// </summary>
        public IObservable<Unit> OnLoaded => _isLoaded ? Observable.Return(Unit.Default) : _onLoadedCommand;

        public void Initialize()
        {
            if (_isLoaded)
            {
                return;
            }

            Data = LoadData();
            OnDataLoaded();

            _isLoaded = true;

            _onLoadedCommand.Execute();
        }

        protected virtual void OnDataLoaded()
        {
            
        }
        
        private TData LoadData()
        {
            // If the asset is not a DataBase<TData>, the as-cast yields null and reading .data
            // throws. Because the throw happens before _isLoaded is set, a later Initialize call
            // tries again.
            return (AddressableBase<RemoteConfigAssets, ScriptableObject>
                    .Get(AssetName) as DataBase<TData>).data;
        }
        
        protected abstract string GetRemoteJson();
    }
}
