// Stand-in for Xamarin.Forms (not served here): Device, DependencyService and MessagingCenter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Xamarin.Forms
{
    /// <summary>
    /// Headless imitation of Device, DependencyService and MessagingCenter. Main-thread calls and
    /// timers are posted to Forms.MainThread. DependencyService scans the assemblies once and keeps
    /// one instance per requested type. MessagingCenter holds its subscribers weakly and calls them
    /// outside its lock.
    /// </summary>
    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string UWP = "UWP";

        /// <summary>
        /// Defaults to Android and changes only from internal code, where Xamarin.Forms reports the
        /// platform the app really runs on.
        /// </summary>
        public static string RuntimePlatform { get; internal set; } = Android;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        public static void BeginInvokeOnMainThread(Action action) => Forms.MainThread.Post(_ => action(), null);

        // A repeating timer on the main thread for as long as the callback answers true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var context = Forms.MainThread;
            Timer timer = null;
            timer = new Timer(_ => context.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
            context.Timers.Add(timer);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        static bool s_scanned;

        public static void Register<T>() where T : class => Register(typeof(T));
        public static void Register<T, TImpl>() where T : class where TImpl : class, T => Register(typeof(TImpl));

        static void Register(Type type) { lock (s_types) if (!s_types.Contains(type)) s_types.Add(type); }

        // The registered implementation of T (from [assembly: Dependency] or Register), one shared instance.
        public static T Get<T>() where T : class
        {
            lock (s_types)
            {
                if (!s_scanned)
                {
                    s_scanned = true;
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        foreach (DependencyAttribute a in assembly.GetCustomAttributes(typeof(DependencyAttribute), false))
                            if (!s_types.Contains(a.Implementor)) s_types.Add(a.Implementor);
                }
                if (s_instances.TryGetValue(typeof(T), out var found)) return (T)found;
                var type = s_types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (type == null) return null;
                var instance = (T)Activator.CreateInstance(type);
                s_instances[typeof(T)] = instance;
                return instance;
            }
        }
    }

    public static class MessagingCenter
    {
        static readonly List<Tuple<WeakReference, string, Type, Action<object>>> s_subscriptions = new List<Tuple<WeakReference, string, Type, Action<object>>>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            lock (s_subscriptions)
                s_subscriptions.Add(Tuple.Create(new WeakReference(subscriber), message, typeof(TSender),
                    (Action<object>)(s => { if (source == null || ReferenceEquals(s, source)) callback((TSender)s); })));
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            lock (s_subscriptions) s_subscriptions.RemoveAll(s => s.Item1.Target == subscriber && s.Item2 == message && s.Item3 == typeof(TSender));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            List<Tuple<WeakReference, string, Type, Action<object>>> targets;
            lock (s_subscriptions)
                targets = s_subscriptions.Where(s => s.Item2 == message && s.Item3 == typeof(TSender) && s.Item1.IsAlive).ToList();
            foreach (var t in targets) t.Item4(sender);
        }

        // The host starts each run with no subscriptions left from another run.
        internal static void Reset() { lock (s_subscriptions) s_subscriptions.Clear(); }
    }
}
