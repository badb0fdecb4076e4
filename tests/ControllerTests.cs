using Keysight.XFramework.Presentation;
using Xunit;

namespace Security.Tests
{
    public class ControllerTests
    {
        [Fact]
        public unsafe void CallbacksNamingTheReceiverRaiseItsEventsUntilDisposed()
        {
            Recorder r = new Recorder();
            Assert.Equal(10, r.Controller.MovementThresholdMaster);
            TouchCallbackReceiver* receiver = *(TouchCallbackReceiver**)(r.Native + 8);
            tCoordinate point = default;
            *(int*)&point = 3;
            *((int*)&point + 1) = 4;
            tTouchData data = default;
            *(int*)&data = 7;
            Module1.OnStartTouch(receiver, point);
            Module1.OnSingleTap(receiver, point);
            Module1.OnDoubleTap(receiver, point);
            Module1.OnLongPress(receiver, point);
            Module1.OnPan(receiver, data);
            Module1.OnPinch(receiver, data);
            Module1.OnFinishTouch(receiver);
            Assert.Equal(new[] { "TouchStarting (3, 4)", "SingleTap (3, 4)", "DoubleTap (3, 4)", "LongPress (3, 4)", "Pan", "Pinch", "TouchFinished" }, r.Lines);
            Assert.Equal(7, r.Data[1].MainPoint.X);

            using (Recorder other = new Recorder())
            {
                int tapTimer = r.TimerId(16);
                r.Dispose();
                Module1.OnStartTouch(receiver, point);
                Assert.Equal(7, r.Lines.Count);
                Assert.Equal(0, TimerImplementation.GetInterval(tapTimer));
                Assert.Equal(250, TimerImplementation.GetInterval(other.TimerId(16)));
            }
        }

        [Fact]
        public unsafe void AReceiverThatNoControllerOwnsRaisesNothing()
        {
            using (Recorder r = new Recorder())
            {
                TouchCallbackReceiver stranger = default;
                Module1.OnStartTouch(&stranger, default);
                Module1.OnFinishTouch(&stranger);
                Assert.Empty(r.Lines);
            }
        }

        [Fact]
        public unsafe void CreateDataEventArgsCarriesEveryField()
        {
            tTouchData native = default;
            byte* raw = (byte*)&native;
            for (int i = 0; i < 8; i++)
            {
                *(int*)(raw + 4 * i) = i + 1;
                *(int*)(raw + 88 + 4 * (i % 4)) = i % 4 + 20;
            }
            for (int i = 0; i < 5; i++)
            {
                *(double*)(raw + 32 + 8 * i) = i + 0.5;
            }
            *(int*)(raw + 72) = 2;
            *(int*)(raw + 76) = (int)FlickMode.Ongoing;
            *(int*)(raw + 80) = (int)GestureMode.PinchY;
            raw[84] = raw[85] = raw[86] = 1;

            TouchData data = TouchController.CreateDataEventArgs(native).Data;
            Assert.Equal("(1, 2) (3, 4) (5, 6) (7, 8) (20, 21) (22, 23)",
                string.Join(" ", data.MainPoint, data.DeltaPoint, data.DeltaPointTotal, data.DeltaPointFinish, data.RawPoint1, data.RawPoint2));
            Assert.Equal(new[] { 0.5, 1.5, 2.5, 3.5, 4.5 }, new[] { data.XScale, data.YScale, data.XScaleFinish, data.YScaleFinish, data.Angle });
            Assert.Equal(2, data.NumberOfTouchPoints);
            Assert.Equal(FlickMode.Ongoing, data.FlickMode);
            Assert.Equal(GestureMode.PinchY, data.GestureMode);
            Assert.True(data.IsPreciseMode && data.ExtraTouchPointDown && data.IsTapAndDrag);
        }

        [Fact]
        public void ATimerStartedByIdRunsItsControllersHandler()
        {
            using (Recorder r = new Recorder())
            {
                int doubleTapTimer = r.TimerId(32);
                TimerImplementation.Start(doubleTapTimer);
                Assert.True(TimerImplementation.IsRunning(doubleTapTimer));
                Recorder.Pump(450);
                Assert.Equal(new[] { "SingleTap (0, 0)", "TouchFinished" }, r.Lines);
                Assert.False(TimerImplementation.IsRunning(doubleTapTimer));
            }
            TimerImplementation own = new TimerImplementation(-7, 50);
            own.Start();
            own.Dispose();
            Assert.False(own.IsRunning());
            Assert.Equal(0, TimerImplementation.GetInterval(-7));
        }

        [Fact]
        public void AnUnknownTimerIdDoesNothing()
        {
            using (Recorder r = new Recorder())
            {
                Module1.OnTimer(-5);
                Assert.Empty(r.Lines);
            }
            TimerImplementation.Start(-5);
            TimerImplementation.Stop(-5);
            TimerImplementation.Unregister(-5);
            Assert.Equal(0, TimerImplementation.GetInterval(-5));
            Assert.False(TimerImplementation.IsRunning(-5));
        }

        [Fact]
        public void TouchCoordinateFormatsAsXY()
        {
            Assert.Equal("(120, -45)", new TouchCoordinate(120, -45).ToString());
        }
    }
}
