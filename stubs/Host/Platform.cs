// Stand-in for a phone's Xamarin.Forms platform: what Xamarin.Forms asks of a platform to run the app's pages.
// It draws nothing; what nothing here calls throws.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VisMobileUpdate.Host
{
    class Platform : IPlatformServices, ISystemResourcesProvider
    {
        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public string RuntimePlatform => throw new NotSupportedException();

        /// <summary>
        /// Runs the action at once on the calling thread, where a phone's platform queues it to its
        /// UI thread.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }

    /// <summary>
    /// The app's main thread: runs what the app posts to it until none of its jobs is left open.
    /// </summary>
    class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int open;

        /// <summary>
        /// The base SynchronizationContext hands posted work to the thread pool; this queues it for
        /// Run to execute on Run's own thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        /// <summary>
        /// The base class ignores operation counts; here each open operation keeps Run waiting for
        /// posts.
        /// </summary>
        public override void OperationStarted() => Interlocked.Increment(ref open);
        public override void OperationCompleted() => Interlocked.Decrement(ref open);

        public void Run(Action start)
        {
            var before = Current;
            SetSynchronizationContext(this);
            try
            {
                start();
                while (open > 0 || queue.Count > 0) queue.Take()();
            }
            finally { SetSynchronizationContext(before); }
        }
    }
}
