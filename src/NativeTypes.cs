using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct TouchCallbackReceiver
{
    private long _storage;
}

/// <summary>
/// Callback delegate*&lt;cTimer*, void*, void&gt; at 0, context at 8, int id at 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct cTimer
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct cTouchCallbackIf
{
    private long _storage;
}

/// <summary>
/// The native controller is 952 bytes; MovementThresholdMaster reads its first int from offset
/// zero.
///   0 int movement threshold (px)        4 int state: the TouchEvent last reported
///   8 TouchCallbackReceiver* receiver
///  16 cTimer* tap, 24 long press, 32 double tap, 40 pan timer
///  48 int gesture: TouchEvent None, Start (a press), Pan, Pinch or Hold
///  52 int tap candidate (1 or 0)
///  56 finger 1 and 80 finger 2, 24 bytes each: int id at 0, int down (1 or 0) at 4,
///     tCoordinate down point at 8, last point at 16
/// 104 tCoordinate the tap that waits for a second one
/// 112 tTouchData the current Pan or Pinch data
/// 216 double x distance, 224 y distance, 232 angle (degrees) at the pinch's start
/// 240 double flick step x, 248 step y; 256 tCoordinate the flick's travel
/// 264 cHistory; the rest is free
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 952)]
[NativeCppClass]
[UnsafeValueType]
internal struct cTouchController
{
    private long _storage;

    /// <summary>
    /// long sample count at 0, then the 11 most recent points from 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 96)]
    [NativeCppClass]
    internal struct cHistory
    {
        private long _storage;
    }
}

/// <summary>
/// 8 bytes, room for two ints, the native x and y.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct tCoordinate
{
    private int _storage;
}

/// <summary>
/// The fields of TouchData in their order: main point 0, delta 8, delta total 16, delta finish 24,
/// x scale 32, y scale 40, x scale finish 48, y scale finish 56, angle 64 (doubles), number of
/// touch points 72, flick mode 76, gesture mode 80 (ints), precise 84, extra touch point down 85,
/// tap and drag 86 (one-byte bools), raw point 1 at 88, raw point 2 at 96.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 104)]
[NativeCppClass]
internal struct tTouchData
{
    private long _storage;
}
