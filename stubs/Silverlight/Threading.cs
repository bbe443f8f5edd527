// Stand-in for Silverlight's System.Windows.Threading: one dispatcher loop on the host's thread,
// which is also that thread's SynchronizationContext, so WebClient's events arrive on it.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action a) { _queue.Add(a); }

        public override void Post(SendOrPostCallback d, object state) { _queue.Add(() => d(state)); }

        // Runs the queued work on the calling thread for good; what a piece of work throws goes to
        // Application.UnhandledException.
        internal void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action work in _queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Application.OnUnhandledException(ex);
                }
            }
        }
    }

    public class DispatcherTimer
    {
        readonly Dispatcher _dispatcher = Deployment.Current.Dispatcher;
        Timer _timer;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer timer = null;
            timer = _timer = new Timer(state => _dispatcher.BeginInvoke(() =>
            {
                if (_timer == timer)
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            }), null, Interval, Interval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
