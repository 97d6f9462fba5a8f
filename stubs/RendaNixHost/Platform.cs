// Stands in for the phone's Xamarin.Forms platform (what a platform package gives an app on the phone):
// the platform services, the system resources, the store of Application.Properties (a file kept between starts)
// and the main (UI) thread with its loop, which runs BeginInvokeOnMainThread, timers and the pages' async handlers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RendaNixHost
{
    /* The main thread: one queue of work, run in order on one thread. */
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int pending, operations;
        public Action AfterEach;
        public Action<Exception> Crashed;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool OnLoop => Thread.CurrentThread == thread;
        /* Nothing queued and no async handler (async void) still running. */
        public bool Pending => Volatile.Read(ref pending) > 0;
        public bool Running => Volatile.Read(ref operations) > 0;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
        /* A new app: handlers of the last one that never ended (awaiting a dialog nobody answered) are forgotten. */
        public void ForgetOperations() => Interlocked.Exchange(ref operations, 0);
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        /* Runs f on the main thread and returns its result (or its exception) to the caller. */
        public T Invoke<T>(Func<T> f)
        {
            if (OnLoop)
                return f();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (d, state) in queue.GetConsumingEnumerable())
            {
                try { d(state); } catch (Exception e) { Crashed?.Invoke(e); }
                try { AfterEach?.Invoke(); } catch (Exception e) { Crashed?.Invoke(e); }
                Interlocked.Decrement(ref pending);
            }
        }
    }

    /* Counts the HTTP requests in flight, so that the finger waits for the app's answers as a user would. */
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int InFlight;
        static IDisposable all;
        public static void Start() => all ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    sealed class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        readonly Action<Uri> openUri;
        readonly HashSet<Timer> timers = new HashSet<Timer>();

        public PlatformServices(MainLoop loop, Action<Uri> openUri) { this.loop = loop; this.openUri = openUri; }

        public bool IsInvokeRequired => !loop.OnLoop;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new LoopTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this phone");
        public void OpenUriAction(Uri uri) => openUri(uri);
        public void QuitApplication() { }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        /* No layout on a text screen: every view asks for a line. */
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (timers) timers.Remove(timer);
                loop.Post(__ => { if (callback()) StartTimer(interval, callback); }, null);
            });
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    /* The animation clock: 60 signals a second on the main thread while animations run. */
    sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;
        public LoopTicker(MainLoop loop) { this.loop = loop; }
        protected override void EnableTimer() => timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /* Application.Properties, kept as a JSON file of strings between starts. */
    sealed class PropertiesFile : IDeserializer
    {
        public string Path;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var properties = new Dictionary<string, object>();
            if (File.Exists(Path))
                foreach (var p in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)))
                    properties[p.Key] = p.Value;
            return Task.FromResult<IDictionary<string, object>>(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var strings = new SortedDictionary<string, string>();
            foreach (var p in properties)
                strings[p.Key] = p.Value?.ToString();
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
            File.WriteAllText(Path, JsonSerializer.Serialize(strings, new JsonSerializerOptions { WriteIndented = true }));
            return Task.CompletedTask;
        }
    }
}
