using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct TouchCallbackReceiver
{
    private long _storage;
}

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
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 952)]
[NativeCppClass]
[UnsafeValueType]
internal struct cTouchController
{
    private long _storage;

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

[StructLayout(LayoutKind.Sequential, Size = 104)]
[NativeCppClass]
internal struct tTouchData
{
    private long _storage;
}
