// Stand-in for Xamarin.Forms (not served here): the host's part, which a phone's platform project would do.
// Init makes the calling thread the main (UI) thread; RunUntilIdle runs its work; alerts are recorded and
// answered by responders the host sets; PressBack is the hardware back button.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public static class Forms
    {
        internal static MainThreadContext MainThread { get; private set; } = new MainThreadContext();

        // Every alert and action sheet shown since Init, in order.
        public static List<Alert> Alerts { get; } = new List<Alert>();

        // How the user answers a question (accept or cancel); by default the cancel button.
        public static Func<Alert, bool> AnswerAlert { get; set; }

        // Which button of an action sheet the user taps; by default cancel.
        public static Func<Alert, string> AnswerActionSheet { get; set; }

        public static void Init(string platform = Device.Android)
        {
            MainThread.Stop();
            MainThread = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(MainThread);
            Device.RuntimePlatform = platform;
            Alerts.Clear();
            AnswerAlert = a => false;
            AnswerActionSheet = a => a.Cancel;
            MessagingCenter.Reset();
            Application.Current = null;
        }

        // Runs the main thread's work until no handler or continuation is pending (timers do not count).
        public static void RunUntilIdle(int timeoutMilliseconds = 20000) => MainThread.RunUntilIdle(timeoutMilliseconds);

        // Layers shown above the pages (a popup library's) see the back button first; true when they handled it.
        public static List<Func<bool>> BackButtonLayers { get; } = new List<Func<bool>>();

        // The hardware back button: a layer above the pages, else the top page handles it, else the navigation pops.
        public static bool PressBack()
        {
            var handled = false;
            Gesture(() => handled = BackButtonLayers.Any(layer => layer()) || (Application.Current?.MainPage?.SendBackButtonPressed() ?? false));
            return handled;
        }

        // A user's gesture reaches the app on the main thread: its handlers run with the main thread's context.
        public static void Gesture(Action userAction)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(MainThread);
            try { userAction(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        internal static Task<object> Show(Alert alert)
        {
            Alerts.Add(alert);
            alert.Answer = alert.IsActionSheet ? AnswerActionSheet(alert) : (object)(alert.Accept != null && AnswerAlert(alert));
            return Task.FromResult(alert.Answer);
        }
    }

    // A single-threaded dispatcher, as a phone's UI thread is. It counts the async void handlers in flight.
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
        int _operations;
        bool _stopped;
        internal readonly List<Timer> Timers = new List<Timer>();

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!_stopped) _queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override void OperationStarted() => Interlocked.Increment(ref _operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
        public override SynchronizationContext CreateCopy() => this;

        public void RunUntilIdle(int timeoutMilliseconds)
        {
            var watch = Stopwatch.StartNew();
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                while (true)
                {
                    if (_queue.TryTake(out var work, Volatile.Read(ref _operations) > 0 ? 20 : 10)) { work.Key(work.Value); continue; }
                    if (Volatile.Read(ref _operations) == 0 && _queue.Count == 0) return;
                    if (watch.ElapsedMilliseconds > timeoutMilliseconds)
                        throw new TimeoutException($"The main thread did not become idle within {timeoutMilliseconds} ms ({_operations} handlers pending).");
                }
            }
            finally { SetSynchronizationContext(previous); }
        }

        public void Stop()
        {
            _stopped = true;
            foreach (var t in Timers) t.Dispose();
        }
    }
}
