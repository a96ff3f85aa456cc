/*
 * Turns WebRequest Begin/End pairs into observables. Each request starts only on subscription and
 * is aborted if the subscription is disposed before a response arrives.
 */
using System.IO;
using System.Net;
using System;
using System.Threading;
namespace UniRx
{
    public static class WebRequestExtensions
    {
        static IObservable<TResult> AbortableDeferredAsyncRequest<TResult>(
            Func<AsyncCallback, object, IAsyncResult> begin,
            Func<IAsyncResult, TResult> end,
            WebRequest request)
        {
            return Observable.Create<TResult>((observer) =>
            {
                var isCompleted = -1; // not started = -1, completed = 0, aborted = 1
                var subscription = Observable.FromAsyncPattern<TResult>(begin, ar =>
                {
                    try
                    {
                        // Completion and disposal race on this counter, and whichever increments
                        // it first takes it from -1 to 0. If completion wins, a later disposal
                        // sees 1 and leaves the finished request alone.
                        Interlocked.Increment(ref isCompleted);
                        return end(ar);
                    }
                    catch (WebException ex)
                    {
                        // An abort makes End throw with RequestCanceled, which becomes a default
                        // result rather than an error; other web errors still propagate.
                        if (ex.Status == WebExceptionStatus.RequestCanceled)
                        {
                            return default(TResult);
                        }

                        throw;
                    }
                })().Subscribe(observer);

                return Disposable.Create(() =>
                {
                    // Only a disposal that comes before completion reaches 0 here, so only that
                    // disposal aborts the request.
                    if (Interlocked.Increment(ref isCompleted) == 0) // ensure `Complete` or `Abort`
                    {
                        subscription.Dispose();
                        request.Abort();
                    }
                });
            });
        }

        public static IObservable<WebResponse> GetResponseAsObservable(this WebRequest request)
        {
            return AbortableDeferredAsyncRequest<WebResponse>(
                request.BeginGetResponse, request.EndGetResponse, request);
        }

        public static IObservable<Stream> GetRequestStreamAsObservable(this WebRequest request)
        {
            return AbortableDeferredAsyncRequest<Stream>(
                request.BeginGetRequestStream, request.EndGetRequestStream, request);
        }
    }
}
