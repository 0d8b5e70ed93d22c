/*
 * Wraps the event-based ReverseGeocodeQuery in a Task: the query's completion event settles a
 * TaskCompletionSource, and the token's cancellation cancels the running query.
 */
namespace SenseTestApplication.UserControl
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Phone.Maps.Services;

    public static class QueryAsyncExtensions
    {
        public static Task<IList<MapLocation>> SearchAsync(this ReverseGeocodeQuery location, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<IList<MapLocation>>();

            // Register to observe a cancellation request.  
            token.Register(() =>
            {
                if (location != null)
                    location.CancelAsync();
            });

            // Set to null first so the lambda below can refer to itself when unsubscribing.
            EventHandler<QueryCompletedEventArgs<IList<MapLocation>>> handler = null;

            handler = (s, e) =>
            {
                if (e.Cancelled)
                    tcs.SetCanceled();
                else if (e.Error != null)
                    tcs.SetException(e.Error);
                else
                    tcs.TrySetResult(e.Result);

                // Detaching here keeps this handler from running on later completions of the same
                // query object.
                location.QueryCompleted -= handler;
            };

            // Subscribing before QueryAsync starts means no completion can be missed.
            location.QueryCompleted += handler;
            location.QueryAsync();

            return tcs.Task;
        }
    }
}
