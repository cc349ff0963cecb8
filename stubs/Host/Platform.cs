// Stand-in for the phone platform's part of Xamarin.Forms: one main-loop thread that runs what is
// posted to it (with a SynchronizationContext, so awaits come back to it), timers, and the assemblies
// DependencyService scans. Members the app never reaches throw.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Balloons.Host
{
    public class Platform : SynchronizationContext, IPlatformServices
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        /// <summary>Runs after each posted action and when the loop is idle.</summary>
        public Action Idle;

        public Platform()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (!_queue.IsCompleted)
            {
                try
                {
                    if (_queue.TryTake(out var action, 250))
                        action();
                    Idle?.Invoke();
                }
                catch (InvalidOperationException) when (_queue.IsCompleted)
                {
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[host] " + e);
                }
            }
        }

        public void Stop() => _queue.CompleteAdding();

        public override void Post(SendOrPostCallback d, object state) => BeginInvokeOnMainThread(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (!IsInvokeRequired || _queue.IsAddingCompleted)
                return func();
            var done = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        public bool IsInvokeRequired => Thread.CurrentThread != _thread;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (!_queue.IsAddingCompleted)
                _queue.Add(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public Assembly[] GetAssemblies()
        {
            foreach (var name in typeof(App).Assembly.GetReferencedAssemblies())
                Assembly.Load(name);
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Dark here, unlike a device, which reports the theme the user set.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        /// <summary>
        /// Every named size gives 14 here, whereas Xamarin.Forms on Android returns different sizes
        /// for Micro, Small, Large and the rest.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Ticker CreateTicker() => throw new NotImplementedException();
        public string GetHash(string input) => throw new NotImplementedException();
        public string GetMD5Hash(string input) => throw new NotImplementedException();
        public Color GetNamedColor(string name) => throw new NotImplementedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotImplementedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotImplementedException();
        public void OpenUriAction(Uri uri) => throw new NotImplementedException();
        public void QuitApplication() => throw new NotImplementedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotImplementedException();
    }
}
