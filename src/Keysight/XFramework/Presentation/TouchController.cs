/*
 * Wraps a native touch gesture recognizer behind .NET events. The constructor allocates the native
 * controller and its callback receiver, and Initialize sets the movement threshold and starts the
 * timer manager and four gesture timers. The caller then feeds each finger's down, move and up
 * input by id. Results arrive at the internal static On* methods with a receiver pointer;
 * FindInstance maps that pointer back to its owner through the static _instances list, and the
 * owner raises the matching event. Dispose frees the timers and native blocks, and the last
 * controller released also shuts the timer manager down.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;

namespace Keysight.XFramework.Presentation
{
    /// <summary>
    /// Members keep their default numbers, None = 0 up to End = 7; the native state at offset 4 and
    /// gesture at offset 48 hold these values, so reordering members changes their meaning.
    /// </summary>
    public enum TouchEvent
    {
        None,
        Start,
        SingleTap,
        DoubleTap,
        Hold,
        Pan,
        Pinch,
        End
    };

    /// <summary>
    /// CreateDataEventArgs casts the int at offset 76 of tTouchData to this type, so member order
    /// fixes the mapping: 0 None, 1 Start, 2 Ongoing, 3 Finish.
    /// </summary>
    public enum FlickMode
    {
        None,
        Start,
        Ongoing,
        Finish
    };

    /// <summary>
    /// Cast from the int at offset 80 of tTouchData, so 0 is None, 1 PanX, 2 PanY, 3 PinchX, 4
    /// PinchY; reordering breaks that mapping.
    /// </summary>
    public enum GestureMode
    {
        None,
        PanX,
        PanY,
        PinchX,
        PinchY
    };

    /// <summary>
    /// The controller reinterprets this struct as a native tCoordinate and copies it out of
    /// tTouchData by pointer, so its fields must stay two ints, x then y, in 8 bytes.
    /// </summary>
    public struct TouchCoordinate
    {
        private int _x;
        private int _y;

        /// <summary>
        /// A default TouchCoordinate is (0, 0), which is an ordinary point; Empty uses -1 for both
        /// axes so that callers can tell "no point" apart from one.
        /// </summary>
        public static readonly TouchCoordinate Empty = new TouchCoordinate(-1, -1);

        public TouchCoordinate(int x, int y)
        {
            _x = x;
            _y = y;
        }

        public int X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        public int Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        /// <summary>
        /// For x = 120 and y = 45 this returns "(120, 45)".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("(");
            stringBuilder.Append(_x);
            stringBuilder.Append(", ");
            stringBuilder.Append(_y);
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
    };

    /// <summary>
    /// A plain value type filled field by field in CreateDataEventArgs; each TouchDataEventArgs
    /// holds its own copy, so a handler's changes to it don't reach other handlers or the native
    /// data.
    /// </summary>
    public struct TouchData
    {
        private TouchCoordinate _mainPoint;
        private TouchCoordinate _deltaPoint;
        private TouchCoordinate _deltaPointTotal;
        private TouchCoordinate _deltaPointFinish;
        private double _xScale;
        private double _yScale;
        private double _xScaleFinish;
        private double _yScaleFinish;
        private double _angle;
        private int _numberOfTouchPoints;
        private FlickMode _flickMode;
        private GestureMode _gestureMode;
        private bool _isPreciseMode;
        private bool _extraTouchPointDown;
        private bool _isTapAndDrag;
        private TouchCoordinate _rawPoint1;
        private TouchCoordinate _rawPoint2;

        public TouchCoordinate MainPoint
        {
            get
            {
                return _mainPoint;
            }
            set
            {
                _mainPoint = value;
            }
        }

        public TouchCoordinate DeltaPoint
        {
            get
            {
                return _deltaPoint;
            }
            set
            {
                _deltaPoint = value;
            }
        }

        public TouchCoordinate DeltaPointTotal
        {
            get
            {
                return _deltaPointTotal;
            }
            set
            {
                _deltaPointTotal = value;
            }
        }

        public TouchCoordinate DeltaPointFinish
        {
            get
            {
                return _deltaPointFinish;
            }
            set
            {
                _deltaPointFinish = value;
            }
        }

        public double XScale
        {
            get
            {
                return _xScale;
            }
            set
            {
                _xScale = value;
            }
        }

        public double YScale
        {
            get
            {
                return _yScale;
            }
            set
            {
                _yScale = value;
            }
        }

        public double XScaleFinish
        {
            get
            {
                return _xScaleFinish;
            }
            set
            {
                _xScaleFinish = value;
            }
        }

        public double YScaleFinish
        {
            get
            {
                return _yScaleFinish;
            }
            set
            {
                _yScaleFinish = value;
            }
        }

        public double Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }

        public int NumberOfTouchPoints
        {
            get
            {
                return _numberOfTouchPoints;
            }
            set
            {
                _numberOfTouchPoints = value;
            }
        }

        public FlickMode FlickMode
        {
            get
            {
                return _flickMode;
            }
            set
            {
                _flickMode = value;
            }
        }

        public GestureMode GestureMode
        {
            get
            {
                return _gestureMode;
            }
            set
            {
                _gestureMode = value;
            }
        }

        public bool IsPreciseMode
        {
            // Marks the bool to be marshalled as a single byte, matching the one-byte flags at
            // offsets 84 to 86 of tTouchData.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _isPreciseMode;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                _isPreciseMode = value;
            }
        }

        public bool ExtraTouchPointDown
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _extraTouchPointDown;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                _extraTouchPointDown = value;
            }
        }

        public bool IsTapAndDrag
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _isTapAndDrag;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                _isTapAndDrag = value;
            }
        }

        public TouchCoordinate RawPoint1
        {
            get
            {
                return _rawPoint1;
            }
            set
            {
                _rawPoint1 = value;
            }
        }

        public TouchCoordinate RawPoint2
        {
            get
            {
                return _rawPoint2;
            }
            set
            {
                _rawPoint2 = value;
            }
        }
    }

    /// <summary>
    /// Carries one point for the start, single tap, double tap and long press events; the position
    /// can't be changed after construction.
    /// </summary>
    public class TouchPositionEventArgs : EventArgs
    {
        private TouchCoordinate _position;

        public TouchPositionEventArgs(TouchCoordinate position) : base()
        {
            _position = position;
        }

        public TouchCoordinate Position
        {
            get
            {
                return _position;
            }
        }
    }

    /// <summary>
    /// Carries a full TouchData snapshot for the Pan and Pinch events.
    /// </summary>
    public class TouchDataEventArgs : EventArgs
    {
        private TouchData _data;

        public TouchDataEventArgs(TouchData data) : base()
        {
            _data = data;
        }

        public TouchData Data
        {
            get
            {
                return _data;
            }
        }
    }

    public partial class TouchController : IDisposable
    {
        /// <summary>
        /// Bounds the loop in HandleEndEventNative over the finger slots at offsets 56 and 80; the
        /// layout holds only two slots, so a larger value would read past finger 2 into the data at
        /// offset 104.
        /// </summary>
        public const int MaxNumberOfTouchPoints = 2;

        public event EventHandler<TouchPositionEventArgs> TouchStarting
        {
            // Synchronized accessors lock on the instance, so two threads adding or removing
            // handlers at once can't lose one another's change to the delegate field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                TouchStartingHandler = (EventHandler<TouchPositionEventArgs>)Delegate.Combine(TouchStartingHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                TouchStartingHandler = (EventHandler<TouchPositionEventArgs>)Delegate.Remove(TouchStartingHandler, value);
            }
        }

        private EventHandler<TouchPositionEventArgs> TouchStartingHandler;

        public event EventHandler<TouchPositionEventArgs> SingleTap
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                SingleTapHandler = (EventHandler<TouchPositionEventArgs>)Delegate.Combine(SingleTapHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                SingleTapHandler = (EventHandler<TouchPositionEventArgs>)Delegate.Remove(SingleTapHandler, value);
            }
        }

        private EventHandler<TouchPositionEventArgs> SingleTapHandler;

        public event EventHandler<TouchPositionEventArgs> DoubleTap
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                DoubleTapHandler = (EventHandler<TouchPositionEventArgs>)Delegate.Combine(DoubleTapHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                DoubleTapHandler = (EventHandler<TouchPositionEventArgs>)Delegate.Remove(DoubleTapHandler, value);
            }
        }
        private EventHandler<TouchPositionEventArgs> DoubleTapHandler;

        public event EventHandler<TouchPositionEventArgs> LongPress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                LongPressHandler = (EventHandler<TouchPositionEventArgs>)Delegate.Combine(LongPressHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                LongPressHandler = (EventHandler<TouchPositionEventArgs>)Delegate.Remove(LongPressHandler, value);
            }
        }
        private EventHandler<TouchPositionEventArgs> LongPressHandler;

        public event EventHandler<TouchDataEventArgs> Pan
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                PanHandler = (EventHandler<TouchDataEventArgs>)Delegate.Combine(PanHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                PanHandler = (EventHandler<TouchDataEventArgs>)Delegate.Remove(PanHandler, value);
            }
        }
        private EventHandler<TouchDataEventArgs> PanHandler;

        public event EventHandler<TouchDataEventArgs> Pinch
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                PinchHandler = (EventHandler<TouchDataEventArgs>)Delegate.Combine(PinchHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                PinchHandler = (EventHandler<TouchDataEventArgs>)Delegate.Remove(PinchHandler, value);
            }
        }
        private EventHandler<TouchDataEventArgs> PinchHandler;

        public event EventHandler TouchFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                TouchFinishedHandler = (EventHandler)Delegate.Combine(TouchFinishedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                TouchFinishedHandler = (EventHandler)Delegate.Remove(TouchFinishedHandler, value);
            }
        }
        private EventHandler TouchFinishedHandler;

        /// <summary>
        /// Static and shared by every controller: an instance is added in the constructor and
        /// removed in ReleaseResources, which keeps it reachable until disposed. Callbacks are
        /// routed by searching it, and when it becomes empty the timer manager is shut down.
        /// </summary>
        private static List<TouchController> _instances = new List<TouchController>();

        /// <summary>
        /// This instance owns the native block; it is null after ReleaseResources.
        /// </summary>
        unsafe private cTouchController* _controller;
        /// <summary>
        /// Serves as the key by which FindInstance matches a callback to its controller, so each
        /// controller must keep its own receiver.
        /// </summary>
        unsafe private TouchCallbackReceiver* _callbackReceiver;

        /// <summary>
        /// Allocates the native controller and its receiver, zeroed, hands the receiver to the
        /// controller and lists this instance for FindInstance.
        /// </summary>
        public unsafe TouchController()
        {
            // calloc zeroes the block, so until Initialize runs the threshold reads 0, all four
            // timer slots are null and both fingers count as up.
            _controller = (cTouchController*)Module1.calloc(1, (nuint)sizeof(cTouchController));
            _callbackReceiver = (TouchCallbackReceiver*)Module1.calloc(1, (nuint)sizeof(TouchCallbackReceiver));
            *(TouchCallbackReceiver**)((byte*)_controller + 8) = _callbackReceiver;
            // Registering here lets callbacks for this receiver find the instance from its first
            // event on.
            _instances.Add(this);
        }

        /// <summary>
        /// Writes the default movement threshold and creates the four gesture timers, stopped, with
        /// the controller as their context.
        /// </summary>
        private static unsafe void InitializeNative(cTouchController* controller)
        {
            *(int*)controller = 10;
            *(cTimer**)((byte*)controller + 16) = cTimerManager.CreateTimer(&Module1.OnTapTimerElapsed, controller, 250);
            *(cTimer**)((byte*)controller + 24) = cTimerManager.CreateTimer(&Module1.OnLongPressTimerElapsed, controller, 800);
            *(cTimer**)((byte*)controller + 32) = cTimerManager.CreateTimer(&Module1.OnDoubleTapTimerElapsed, controller, 300);
            *(cTimer**)((byte*)controller + 40) = cTimerManager.CreateTimer(&Module1.OnPanTimerElapsed, controller, 20);
        }

        /// <summary>
        /// The caller's touch input; id tells the fingers apart.
        /// </summary>
        public unsafe void HandleDownEvent(int id, TouchCoordinate position)
        {
            // TouchCoordinate and tCoordinate are both 8 bytes holding x then y, so the position
            // is passed by reinterpreting its bytes rather than by converting it.
            Module1.TouchDown(_controller, id, *(tCoordinate*)&position);
        }

        public unsafe void HandleMoveEvent(int id, TouchCoordinate position)
        {
            // Same reinterpretation as HandleDownEvent; the id must match the one given when that
            // finger went down.
            Module1.TouchMove(_controller, id, *(tCoordinate*)&position);
        }

        public unsafe void HandleUpEvent(int id, TouchCoordinate position)
        {
            // Same reinterpretation as HandleDownEvent.
            Module1.TouchUp(_controller, id, *(tCoordinate*)&position);
        }

        /// <summary>
        /// Lifts every finger still down at its last point.
        /// </summary>
        private static unsafe void HandleEndEventNative(cTouchController* controller)
        {
            // i = 0 gives slot offset 56 and i = 1 gives 56 + 24 = 80, the two finger slots of the
            // native layout.
            for (int i = 0; i < MaxNumberOfTouchPoints; i++)
            {
                byte* finger = (byte*)controller + 56 + 24 * i;
                // The int at slot offset 4 is the down flag, so fingers already lifted are skipped
                // and never get a second up.
                if (*(int*)(finger + 4) != 0)
                {
                    // Passes the slot's own id and its last point from slot offset 16, so the
                    // gesture ends as if the finger had been lifted where it was last seen.
                    Module1.TouchUp(controller, *(int*)finger, *(tCoordinate*)(finger + 16));
                }
            }
        }

        public unsafe void Initialize()
        {
            // The timer manager is set up before InitializeNative creates timers through it; the
            // threshold and timers exist only after this call.
            cTimerManager.Init();
            InitializeNative(_controller);
        }

        public unsafe void HandleEndEvent()
        {
            // Useful when input stops without up events for every finger; fingers that are already
            // up are left alone.
            HandleEndEventNative(_controller);
        }

        public unsafe int MovementThresholdMaster
        {
            get
            {
                // Reads 0 before Initialize and 10 after it, since that value is written only in
                // InitializeNative.
                return *(int*)_controller;
            }
        }

        protected void raise_TouchStarting(object sender, TouchPositionEventArgs args)
        {
            // The handler is copied to a local first, so a handler removed on another thread
            // between the null check and the call can't leave a null delegate to invoke.
            EventHandler<TouchPositionEventArgs> handler = TouchStartingHandler;
            if (handler != null) { handler.Invoke(sender, args); }
        }

        protected void raise_SingleTap(object sender, TouchPositionEventArgs args)
        {
            EventHandler<TouchPositionEventArgs> handler = SingleTapHandler;
            if (handler != null) { handler.Invoke(sender, args); }
        }

        protected void raise_DoubleTap(object sender, TouchPositionEventArgs args)
        {
            EventHandler<TouchPositionEventArgs> handler = DoubleTapHandler;
            if (handler != null) { handler.Invoke(sender, args); }
        }

        protected void raise_LongPress(object sender, TouchPositionEventArgs args)
        {
            EventHandler<TouchPositionEventArgs> handler = LongPressHandler;
            if (handler != null) { handler.Invoke(sender, args); }
        }

        protected void raise_Pan(object sender, TouchDataEventArgs args)
        {
            EventHandler<TouchDataEventArgs> handler = PanHandler;
            if (handler != null) { handler.Invoke(sender, args); }
        }

        protected void raise_Pinch(object sender, TouchDataEventArgs args)
        {
            EventHandler<TouchDataEventArgs> handler = PinchHandler;
            if (handler != null) { handler.Invoke(sender, args); }
        }

        protected void raise_TouchFinished(object sender, EventArgs args)
        {
            EventHandler handler = TouchFinishedHandler;
            if (handler != null) { handler.Invoke(sender, args); }
        }

        /// <summary>
        /// Wraps the native point in event args and raises TouchStarting with this controller as
        /// sender; the delegate is copied before the null check for the same reason as in
        /// raise_TouchStarting.
        /// </summary>
        private void OnStartTouch(tCoordinate position)
        {
            TouchPositionEventArgs args = CreatePositionEventArgs(position);
            var handler = TouchStartingHandler;
            if (handler != null) { handler(this, args); }
        }

        internal static unsafe void OnStartTouch(TouchCallbackReceiver* sender, tCoordinate position)
        {
            // FindInstance returns null for a receiver whose controller is already released, so a
            // late callback is dropped instead of raising an event.
            TouchController instance = FindInstance(sender);
            if (instance != null)
            {
                instance.OnStartTouch(position);
            }
        }

        private void OnSingleTap(tCoordinate position)
        {
            TouchPositionEventArgs args = CreatePositionEventArgs(position);
            var handler = SingleTapHandler;
            if (handler != null) { handler(this, args); }
        }

        internal static unsafe void OnSingleTap(TouchCallbackReceiver* sender, tCoordinate position)
        {
            TouchController instance = FindInstance(sender);
            if (instance != null)
            {
                instance.OnSingleTap(position);
            }
        }

        private void OnDoubleTap(tCoordinate position)
        {
            TouchPositionEventArgs args = CreatePositionEventArgs(position);
            var handler = DoubleTapHandler;
            if (handler != null) { handler(this, args); }
        }

        internal static unsafe void OnDoubleTap(TouchCallbackReceiver* sender, tCoordinate position)
        {
            TouchController instance = FindInstance(sender);
            if (instance != null)
            {
                instance.OnDoubleTap(position);
            }
        }

        private void OnLongPress(tCoordinate position)
        {
            TouchPositionEventArgs args = CreatePositionEventArgs(position);
            var handler = LongPressHandler;
            if (handler != null) { handler(this, args); }
        }

        internal static unsafe void OnLongPress(TouchCallbackReceiver* sender, tCoordinate position)
        {
            TouchController instance = FindInstance(sender);
            if (instance != null)
            {
                instance.OnLongPress(position);
            }
        }

        /// <summary>
        /// Pan and Pinch hand over a full TouchData copy built by CreateDataEventArgs.
        /// </summary>
        private void OnPan(tTouchData data)
        {
            TouchDataEventArgs args = CreateDataEventArgs(data);
            var handler = PanHandler;
            if (handler != null) { handler(this, args); }
        }

        internal static unsafe void OnPan(TouchCallbackReceiver* sender, tTouchData data)
        {
            TouchController instance = FindInstance(sender);
            if (instance != null)
            {
                instance.OnPan(data);
            }
        }

        private void OnPinch(tTouchData data)
        {
            TouchDataEventArgs args = CreateDataEventArgs(data);
            var handler = PinchHandler;
            if (handler != null) { handler(this, args); }
        }

        internal static unsafe void OnPinch(TouchCallbackReceiver* sender, tTouchData data)
        {
            TouchController instance = FindInstance(sender);
            if (instance != null)
            {
                instance.OnPinch(data);
            }
        }

        /// <summary>
        /// No data accompanies the end of a touch, so the shared EventArgs.Empty is used.
        /// </summary>
        private void OnFinishTouch()
        {
            EventArgs args = EventArgs.Empty;
            var handler = TouchFinishedHandler;
            if (handler != null) { handler(this, args); }
        }

        internal static unsafe void OnFinishTouch(TouchCallbackReceiver* sender)
        {
            TouchController instance = FindInstance(sender);
            if (instance != null)
            {
                instance.OnFinishTouch();
            }
        }

        internal static unsafe TouchPositionEventArgs CreatePositionEventArgs(tCoordinate position)
        {
            // The first int of the native point becomes x and the second y; a tCoordinate holding
            // 120 then 45 yields (120, 45).
            return new TouchPositionEventArgs(new TouchCoordinate(*(int*)&position, *((int*)&position + 1)));
        }

        /// <summary>
        /// Copies every field of the native data, at the offsets listed on tTouchData.
        /// </summary>
        internal static unsafe TouchDataEventArgs CreateDataEventArgs(tTouchData data)
        {
            // data is a by-value copy on the stack, so its address stays fixed while the fields
            // are read at their byte offsets.
            byte* raw = (byte*)&data;
            TouchData touchData = new TouchData();
            touchData.MainPoint = *(TouchCoordinate*)raw;
            touchData.DeltaPoint = *(TouchCoordinate*)(raw + 8);
            touchData.DeltaPointTotal = *(TouchCoordinate*)(raw + 16);
            touchData.DeltaPointFinish = *(TouchCoordinate*)(raw + 24);
            touchData.XScale = *(double*)(raw + 32);
            touchData.YScale = *(double*)(raw + 40);
            touchData.XScaleFinish = *(double*)(raw + 48);
            touchData.YScaleFinish = *(double*)(raw + 56);
            touchData.Angle = *(double*)(raw + 64);
            touchData.NumberOfTouchPoints = *(int*)(raw + 72);
            // An enum cast does no range check, so a native value outside 0 to 3 stays as that
            // plain number in FlickMode.
            touchData.FlickMode = (FlickMode)(*(int*)(raw + 76));
            touchData.GestureMode = (GestureMode)(*(int*)(raw + 80));
            // Any nonzero byte counts as true, not just 1.
            touchData.IsPreciseMode = raw[84] != 0;
            touchData.ExtraTouchPointDown = raw[85] != 0;
            touchData.IsTapAndDrag = raw[86] != 0;
            touchData.RawPoint1 = *(TouchCoordinate*)(raw + 88);
            touchData.RawPoint2 = *(TouchCoordinate*)(raw + 96);
            return new TouchDataEventArgs(touchData);
        }

        private static unsafe TouchController FindInstance(TouchCallbackReceiver* callbackReceiver)
        {
            // A linear search by pointer identity over every live controller; the first match
            // wins.
            foreach (TouchController controller in _instances)
            {
                if (controller._callbackReceiver == callbackReceiver)
                {
                    return controller;
                }
            }
            // Null means the receiver belongs to no registered controller; every static On* method
            // checks for it.
            return null;
        }

        /// <summary>
        /// Deletes this controller's timers and frees its blocks; the last controller to go takes
        /// the timer manager down with it.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            // Visits offsets 16, 24, 32 and 40, the tap, long press, double tap and pan timer
            // slots.
            for (int offset = 16; offset <= 40; offset += 8)
            {
                cTimer* timer = *(cTimer**)((byte*)_controller + offset);
                // Slots stay null when Initialize never ran, so a controller that was only
                // constructed frees no timers.
                if (timer != null)
                {
                    // Each timer is removed from the manager before it is destroyed and its memory
                    // freed, so the manager no longer holds it once it is gone.
                    cTimerManager.DeleteTimer(timer);
                    Module1.DestroyTimer(timer);
                    Module1.delete(timer);
                }
            }
            Module1.delete(_controller);
            Module1.delete(_callbackReceiver);
            // Clearing the pointers removes any link from this instance to the freed blocks.
            _controller = null;
            _callbackReceiver = null;
            _instances.Remove(this);
            // The timer manager is shared, so it is shut down only when the last registered
            // controller is released; a new controller must call Initialize again to restart it.
            if (_instances.Count == 0)
            {
                cTimerManager.DeInit();
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool explicitDisposing)
        {
            // With false nothing is freed, so native memory and timers are released only through
            // Dispose().
            if (explicitDisposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The native resources are already released by this point, so finalization is
            // suppressed for this object.
            System.GC.SuppressFinalize(this);
        }
    }
}
