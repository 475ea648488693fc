/*
 * Remote databases expose an Initialize call and an OnLoaded stream that emits UniRx Unit.
 */
using System;
using UniRx;

namespace Db.Utils
{
    public interface IRemoteBaseObservable
    {
        IObservable<Unit> OnLoaded { get; }
    }

    public interface IRemoteBase
    {
        void Initialize();
    }
}
