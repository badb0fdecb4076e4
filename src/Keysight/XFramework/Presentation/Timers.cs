internal partial class Module1 {
    /// <summary>
    /// Binds the C free function; DeInit calls it on each cTimer block once DestroyTimer has run,
    /// so the block it gets must come from calloc.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(
        "libc",
        EntryPoint = "free",
        SetLastError = true,
        CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl
    )]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* pointer);

    /// <summary>
    /// Allocates the native blocks zeroed; delete frees them.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(
        "libc",
        EntryPoint = "calloc",
        SetLastError = true,
        CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl
    )]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* calloc(nuint count, nuint size);

    /// <summary>
    /// The timer's id.
    /// </summary>
    internal static unsafe int GetTimerId(cTimer* e)
    {
        // CreateTimer lays out a cTimer as callback pointer at byte 0, context pointer at byte 8
        // and the int id at byte 16; this reads the id back from that last slot.
        return *(int*)((byte*)e + 16);
    }

    /// <summary>
    /// Fires the timer: its callback gets the timer and the context it was created with.
    /// </summary>
    internal static unsafe void FireTimer(cTimer* e)
    {
        // Reads the function pointer from byte 0 and the context from byte 8, both as written by
        // CreateTimer.
        delegate*<cTimer*, void*, void> callback = *(delegate*<cTimer*, void*, void>*)e;
        callback(e, *(void**)((byte*)e + 8));
    }

    /// <summary>
    /// The timer's destructor: stops and unregisters its managed timer. The caller frees the block.
    /// </summary>
    internal static unsafe void DestroyTimer(cTimer* e)
    {
        // Stop must come before Unregister: Unregister nulls the list slot, after which Stop(id)
        // could no longer find the timer and would do nothing.
        Keysight.XFramework.Presentation.TimerImplementation.Stop(GetTimerId(e));
        Keysight.XFramework.Presentation.TimerImplementation.Unregister(GetTimerId(e));
    }

    internal static unsafe void NotifyTouchBegin(
        cTouchCallbackIf* e,
        tCoordinate point
    )
    {
    }

    internal static unsafe void NotifyTouchMove(
        cTouchCallbackIf* e,
        tCoordinate point
    )
    {
    }

    internal static unsafe void NotifyTouchEnd(
        cTouchCallbackIf* e,
        tCoordinate point
    )
    {
    }

    internal static unsafe void NotifyTouchCancel(
        cTouchCallbackIf* e,
        tCoordinate point
    )
    {
    }

    internal static unsafe void NotifyPanData(
        cTouchCallbackIf* e,
        tTouchData touchData
    )
    {
    }

    internal static unsafe void NotifyPinchData(
        cTouchCallbackIf* e,
        tTouchData touchData
    )
    {
    }

    internal static unsafe void NotifyTouchFinish(cTouchCallbackIf* e)
    {
    }

    /// <summary>
    /// Writes a zero long, clearing only the first eight bytes of the history block.
    /// </summary>
    internal static unsafe void ClearTouchHistory(cTouchController.cHistory* e)
    {
        *(long*)e = 0L;
    }

    /// <summary>
    /// Matches the cTimer callback signature, so it can be passed to CreateTimer; the context given
    /// there is taken as the cTouchController, and the timer argument is not used.
    /// </summary>
    internal static unsafe void OnTapTimerElapsed(
        cTimer* timer,
        void* pTouch
    )
    {
        HandleTapTimer((cTouchController*)pTouch);
    }

    /// <summary>
    /// Same adapter shape as OnTapTimerElapsed, routing to the long-press handler.
    /// </summary>
    internal static unsafe void OnLongPressTimerElapsed(
        cTimer* timer,
        void* pTouch
    )
    {
        HandleLongPressTimer((cTouchController*)pTouch);
    }

    internal static unsafe void OnDoubleTapTimerElapsed(
        cTimer* timer,
        void* pTouch
    )
    {
        HandleDoubleTapTimer((cTouchController*)pTouch);
    }

    internal static unsafe void OnPanTimerElapsed(
        cTimer* timer,
        void* pTouch
    )
    {
        HandlePanTimer((cTouchController*)pTouch);
    }

    /// <summary>
    /// Called on each DispatcherTimer tick with the managed timer's id; cTimerManager maps that id
    /// back to the native cTimer and fires its callback.
    /// </summary>
    internal static void OnTimer(int id)
    {
        cTimerManager.OnTimer(id);
    }

    /// <summary>
    /// This and the following On* methods forward receiver callbacks unchanged to the managed
    /// TouchController.
    /// </summary>
    internal static unsafe void OnStartTouch(TouchCallbackReceiver* sender, tCoordinate position)
    {
        Keysight.XFramework.Presentation.TouchController.OnStartTouch(sender, position);
    }

    internal static unsafe void OnSingleTap(TouchCallbackReceiver* sender, tCoordinate position)
    {
        Keysight.XFramework.Presentation.TouchController.OnSingleTap(sender, position);
    }

    internal static unsafe void OnDoubleTap(TouchCallbackReceiver* sender, tCoordinate position)
    {
        Keysight.XFramework.Presentation.TouchController.OnDoubleTap(sender, position);
    }

    internal static unsafe void OnLongPress(TouchCallbackReceiver* sender, tCoordinate position)
    {
        Keysight.XFramework.Presentation.TouchController.OnLongPress(sender, position);
    }

    internal static unsafe void OnPan(TouchCallbackReceiver* sender, tTouchData data)
    {
        Keysight.XFramework.Presentation.TouchController.OnPan(sender, data);
    }

    internal static unsafe void OnPinch(TouchCallbackReceiver* sender, tTouchData data)
    {
        Keysight.XFramework.Presentation.TouchController.OnPinch(sender, data);
    }

    internal static unsafe void OnFinishTouch(TouchCallbackReceiver* sender)
    {
        Keysight.XFramework.Presentation.TouchController.OnFinishTouch(sender);
    }
}
namespace Keysight.XFramework.Presentation
{
    /// <summary>
    /// Managed side of a native timer, found by its int id through a static list that is searched
    /// in order.
    /// </summary>
    internal class TimerImplementation : System.IDisposable
    {
        /// <summary>
        /// Holds every constructed instance, which keeps them reachable even though CreateTimer
        /// discards the constructor's result; Unregister leaves null slots, so lookups must skip
        /// nulls.
        /// </summary>
        private static System.Collections.Generic.List<TimerImplementation> _instances;

        static TimerImplementation()
        {
            _instances = new System.Collections.Generic.List<TimerImplementation>();
        }

        private System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// Last interval set, in milliseconds, kept so GetInterval can return it as an int.
        /// </summary>
        private int _interval;
        /// <summary>
        /// Running state is tracked here by Start, Reset, Stop and SetInterval rather than read
        /// from the dispatcher timer.
        /// </summary>
        private bool _isRunning;
        private int _id;

        /// <summary>
        /// Created stopped; each tick is routed by id to the native timer through Module1.OnTimer.
        /// </summary>
        public TimerImplementation(int id, int intervalMilliseconds)
        {
            _id = id;
            _timer = new System.Windows.Threading.DispatcherTimer();
            Interval = intervalMilliseconds;
            // The lambda reads _id when each tick fires, not when it is built.
            _timer.Tick += (sender, e) => Module1.OnTimer(_id);
            // Listing the instance is what lets the static id-based methods find it; with
            // duplicate ids, GetItem returns the earliest.
            _instances.Add(this);
        }

        /// <summary>
        /// Nulls the first matching slot instead of removing it. For [A(1), B(2)], Unregister(1)
        /// gives [null, B(2)] and GetItem(2) still finds B; an unknown id changes nothing.
        /// </summary>
        public static void Unregister(int id)
        {
            int index = -1;
            for (int i = 0; i < _instances.Count; i++)
            {
                TimerImplementation item = _instances[i];
                if (item != null && item._id == id)
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
            {
                _instances[index] = null;
            }
        }

        public void Start()
        {
            // Makes a repeated Start a no-op while the timer is marked running.
            if (!_isRunning)
            {
                _timer.Start();
                _isRunning = true;
            }
        }

        public static void Start(int id)
        {
            TimerImplementation timer = GetItem(id);
            if (timer != null)
            {
                timer.Start();
            }
        }

        /// <summary>
        /// Unlike Start, this calls the dispatcher timer's Start without checking _isRunning.
        /// </summary>
        public void Reset()
        {
            _timer.Start();
            _isRunning = true;
        }

        /// <summary>
        /// Acts like Reset on the instance found by id; an unknown id does nothing.
        /// </summary>
        public static void Reset(int id)
        {
            TimerImplementation timer = GetItem(id);
            if (timer != null)
            {
                timer._timer.Start();
                timer._isRunning = true;
            }
        }

        public void Stop()
        {
            _timer.Stop();
            _isRunning = false;
        }

        public static void Stop(int id)
        {
            TimerImplementation timer = GetItem(id);
            if (timer != null)
            {
                timer._timer.Stop();
                timer._isRunning = false;
            }
        }

        /// <summary>
        /// Besides changing the interval, this starts the timer, so a stopped timer begins running
        /// after its interval is set.
        /// </summary>
        public static void SetInterval(int id, int intervalMilliseconds)
        {
            TimerImplementation timer = GetItem(id);
            if (timer != null)
            {
                timer.Interval = intervalMilliseconds;
                timer._timer.Start();
                timer._isRunning = true;
            }
        }

        /// <summary>
        /// Returns 0 for an unknown id, which cannot be told apart from a timer whose interval is
        /// 0.
        /// </summary>
        public static int GetInterval(int id)
        {
            TimerImplementation timer = GetItem(id);
            if (timer != null)
            {
                return timer._interval;
            }
            return 0;
        }

        /// <summary>
        /// The bool is marshalled as a single byte for native callers.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsRunning()
        {
            return _isRunning;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool IsRunning(int id)
        {
            TimerImplementation timer = GetItem(id);
            if (timer != null)
            {
                return timer._isRunning;
            }
            return false;
        }

        /// <summary>
        /// Stops the timer and takes it out of the list; disposes the timer only if it implements
        /// IDisposable.
        /// </summary>
        private void ReleaseTimer()
        {
            Stop();
            // Removes the first entry equal to this instance; if Unregister already nulled its
            // slot, there is no match and the list is unchanged.
            _instances.Remove(this);
            System.IDisposable disposable = _timer as System.IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            System.GC.SuppressFinalize(this);
        }

        public int Interval
        {
            get
            {
                return _interval;
            }
            set
            {
                // The dispatcher timer is set first, so if it rejects the value (it throws for a
                // negative interval), _interval keeps its old value. For example, 250 becomes a
                // TimeSpan of 250 ms.
                _timer.Interval = new System.TimeSpan(0, 0, 0, 0, value);
                _interval = value;
            }
        }

        /// <summary>
        /// Linear search that skips null slots and returns the first instance with a matching id,
        /// or null if none matches.
        /// </summary>
        private static TimerImplementation GetItem(int id)
        {
            foreach (TimerImplementation x in _instances)
            {
                if (x != null
                    && x._id == id)
                {
                    return x;
                }
            }
            return null;
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Only an explicit Dispose call (disposing true) stops the timer and drops it from the
            // list.
            if (disposing)
            {
                ReleaseTimer();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
/// <summary>
/// Owns the native cTimer blocks, listed by id so that managed ticks can reach them. Init must run
/// before CreateTimer, because the table is null until then.
/// </summary>
internal class cTimerManager
{
    public static void Init()
    {
        // Guarded so that repeated Init calls keep the existing table and its timers.
        if (_timerTable == null)
        {
            _timerTable = new System.Collections.Generic.Dictionary<string, nint>();
        }
    }

    /// <summary>
    /// Keys are the decimal text of the id, for example id 3 is stored under "3"; values are the
    /// cTimer addresses.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, nint> _timerTable;

    /// <summary>
    /// Starts at 0 and is incremented before use, so the first timer gets id 1.
    /// </summary>
    private static int _lastId;

    /// <summary>
    /// Allocates a cTimer with a process-unique id, creates its managed timer, stopped, and lists it
    /// under its id.
    /// </summary>
    public static unsafe cTimer* CreateTimer(delegate*<cTimer*, void*, void> callback, void* context, int intervalMilliseconds)
    {
        // calloc zeroes the block; the three stores below fill the offsets that GetTimerId and
        // FireTimer read.
        cTimer* timer = (cTimer*)Module1.calloc(1, (nuint)sizeof(cTimer));
        *(delegate*<cTimer*, void*, void>*)timer = callback;
        *(void**)((byte*)timer + 8) = context;
        *(int*)((byte*)timer + 16) = ++_lastId;
        // The result is not kept here; TimerImplementation's own list holds the instance.
        new Keysight.XFramework.Presentation.TimerImplementation(_lastId, intervalMilliseconds);
        // Dictionary.Add throws on a key that is already present.
        _timerTable.Add(_lastId.ToString(), (nint)timer);
        return timer;
    }

    /// <summary>
    /// Each non-null native timer is passed to DestroyTimer and then freed. The table is emptied
    /// afterwards, so no freed pointer stays in it.
    /// </summary>
    public static unsafe void DeInit()
    {
        foreach (System.Collections.Generic.KeyValuePair<string, nint> x in _timerTable)
        {
            cTimer* timer = (cTimer*)x.Value;
            if (timer != null)
            {
                // DestroyTimer reads the id from the block, so it has to run before the block is
                // freed.
                Module1.DestroyTimer(timer);
                Module1.delete(timer);
            }
        }
        _timerTable.Clear();
    }

    /// <summary>
    /// Finds the entry by pointer value and removes only that table entry; a pointer that is not
    /// listed leaves the table unchanged.
    /// </summary>
    public static unsafe void DeleteTimer(cTimer* pTimer)
    {
        string key = null;
        foreach (System.Collections.Generic.KeyValuePair<string, nint> x in _timerTable)
        {
            if ((cTimer*)x.Value == pTimer)
            {
                key = x.Key;
                // The key is saved and removed after the loop because changing a Dictionary while
                // enumerating it makes the enumerator throw.
                break;
            }
        }
        if (key != null)
        {
            _timerTable.Remove(key);
        }
    }

    /// <summary>
    /// Only the first timer whose id matches gets the tick, through FireTimer. An id that no timer
    /// has is ignored.
    /// </summary>
    public static unsafe void OnTimer(int id)
    {
        // Reads the id stored in each block in turn until one matches.
        foreach (System.Collections.Generic.KeyValuePair<string, nint> x in _timerTable)
        {
            cTimer* timer = (cTimer*)x.Value;
            if (Module1.GetTimerId(timer) == id)
            {
                Module1.FireTimer(timer);
                break;
            }
        }
    }
}
