// The Android host's part for the map-view library, as an app would have it: an activity whose
// layout holds the map's container view, and the main thread's message loop (a SynchronizationContext,
// as Android's main looper has), on which the map is handed over and the library posts its work.
using Android.Gms.Maps;
using AndroidX.Fragment.App;
using Subsystems.CustomMapViewDroid.External;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Subsystems.CustomMapViewDroid.Example
{
    public class MapActivity : FragmentActivity
    {
        /// <summary>Id of the layout's container view that the map fragment goes in.</summary>
        public const int MapContainerId = 0x7f080001;
    }

    public sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

        /// <summary>Work posted after the loop has ended is dropped, as on a finished looper.</summary>
        public override void Post(SendOrPostCallback callback, object state)
        {
            try { _queue.Add((callback, state)); }
            catch (InvalidOperationException) { }
        }

        /// <summary>Makes the calling thread the main thread and runs main on it, then the work posted
        /// to it in order, until the task main returns has ended.</summary>
        public static void Run(Func<Task> main)
        {
            SynchronizationContext previous = Current;
            var loop = new MainLoop();
            SetSynchronizationContext(loop);
            try
            {
                Task task = main();
                task.ContinueWith(_ => loop._queue.CompleteAdding(), TaskScheduler.Default);
                foreach (var (callback, state) in loop._queue.GetConsumingEnumerable())
                    callback(state);
                task.GetAwaiter().GetResult();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }

    public static class MapHost
    {
        /// <summary>Opens a map in a new activity, on the main thread, and waits until it is ready.</summary>
        public static async Task<CMPMapViewProxy> OpenMapAsync(string apiKey)
        {
            var ready = new TaskCompletionSource();
            var proxy = new CMPMapViewProxy(apiKey, new MapActivity(), MapActivity.MapContainerId, new GoogleMapOptions(), () => ready.SetResult());
            await ready.Task.WaitAsync(TimeSpan.FromSeconds(10));
            return proxy;
        }
    }
}
