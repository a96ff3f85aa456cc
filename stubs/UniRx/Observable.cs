// Stand-in for UniRx (namespace UniRx), the reactive library that src/UniRx builds on: the few
// calls those files make, handed on to System.Reactive. Not the library's code.
using System;

namespace UniRx
{
    /// <summary>A disposable that can tell whether it has been disposed.</summary>
    public interface ICancelable : IDisposable
    {
        bool IsDisposed { get; }
    }

    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return System.Reactive.Linq.Observable.Create(subscribe);
        }

        /// <summary>Each call of the returned function calls begin; end's result (or its exception) goes to the subscribers.</summary>
        public static Func<IObservable<TResult>> FromAsyncPattern<TResult>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, TResult> end)
        {
#pragma warning disable CS0618 // Rx keeps it, marked obsolete in favour of tasks.
            return System.Reactive.Linq.Observable.FromAsyncPattern(begin, end);
#pragma warning restore CS0618
        }
    }

    public static class Disposable
    {
        public static IDisposable Create(Action dispose)
        {
            return System.Reactive.Disposables.Disposable.Create(dispose);
        }
    }
}
