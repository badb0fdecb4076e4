using System.Linq;
using Keysight.XFramework.Presentation;
using Xunit;

namespace Security.Tests
{
    public class GestureTests
    {
        [Fact]
        public void ATapIsASingleTapOnceTheDoubleTapTimeHasPassed()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                r.Up(0, 100, 100);
                // On release only the start is raised; the tap is held back in case a second one
                // follows.
                Assert.Equal(new[] { "TouchStarting (100, 100)" }, r.Lines);
                // 450 ms outlasts the double-tap wait, so the held tap comes out as a single tap
                // and the touch finishes.
                Recorder.Pump(450);
                Assert.Equal(new[] { "TouchStarting (100, 100)", "SingleTap (100, 100)", "TouchFinished" }, r.Lines);
            }
        }

        [Fact]
        public void TwoQuickTapsAreADoubleTap()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                r.Up(0, 100, 100);
                // The second tap lands 2 and 1 px from the first and still pairs with it; no
                // SingleTap is raised.
                r.Down(0, 102, 101);
                r.Up(0, 102, 101);
                Recorder.Pump(450);
                Assert.Equal(new[] { "TouchStarting (100, 100)", "TouchStarting (102, 101)", "DoubleTap (102, 101)", "TouchFinished" }, r.Lines);
            }
        }

        [Fact]
        public void AHeldFingerIsALongPressAndItsMovesAreIgnored()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 50, 60);
                Recorder.Pump(1000);
                // After the long press, a 40 px move raises no Pan.
                r.Move(0, 90, 60);
                r.Up(0, 90, 60);
                Recorder.Pump(450);
                Assert.Equal(new[] { "TouchStarting (50, 60)", "LongPress (50, 60)", "TouchFinished" }, r.Lines);
            }
        }

        [Fact]
        public void AMoveOfExactlyTheThresholdIsNoPan()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                // This move and the next are exactly 10 px off on each axis; a pan needs more than
                // that.
                r.Move(0, 110, 90);
                r.Move(0, 90, 110);
                Assert.Empty(r.Data);
                // 11 px across passes the threshold and raises the first Pan.
                r.Move(0, 89, 100);
                Assert.Single(r.Data);
            }
        }

        [Fact]
        public void MovesPastTheThresholdPan()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                r.Move(0, 105, 100);
                r.Move(0, 130, 100);
                r.Move(0, 160, 100);
                // The 5 px move raises nothing, so only the two later moves pan.
                Assert.Equal(2, r.Data.Count);
                TouchData first = r.Data[0];
                // The step is taken from the last move, 130 - 105 = 25, but the total from the
                // down point, 130 - 100 = 30.
                Assert.Equal("(130, 100) (25, 0) (30, 0)", string.Join(" ", first.MainPoint, first.DeltaPoint, first.DeltaPointTotal));
                Assert.Equal(GestureMode.PanX, first.GestureMode);
                Assert.Equal(1, first.NumberOfTouchPoints);
                Assert.Equal(new TouchCoordinate(130, 100), first.RawPoint1);
                Assert.Equal("(160, 100) (30, 0) (60, 0)", string.Join(" ", r.Data[1].MainPoint, r.Data[1].DeltaPoint, r.Data[1].DeltaPointTotal));
                // With 200 px down against 10 across, the mode turns to PanY.
                r.Move(0, 170, 300);
                Assert.Equal(GestureMode.PanY, r.Data[2].GestureMode);
            }
        }

        [Fact]
        public void AFastPanReleasedFlicksUntilItStops()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                r.Move(0, 105, 100);
                r.Move(0, 130, 100);
                r.Move(0, 160, 100);
                r.Up(0, 160, 100);
                Recorder.Pump(1000);
                // The first two entries are the pans from the moves; the flick timer raises the
                // rest while pumping.
                TouchData[] flick = r.Data.Skip(2).ToArray();
                Assert.Equal(FlickMode.Start, flick[0].FlickMode);
                TouchData[] ongoing = flick.Skip(1).Take(flick.Length - 2).ToArray();
                Assert.True(ongoing.Length > 3);
                Assert.All(ongoing, d => Assert.Equal(FlickMode.Ongoing, d.FlickMode));
                // The mean step of the history, 20 px, slowed by a fifth.
                Assert.Equal(16, ongoing.First().DeltaPoint.X);
                Assert.True(ongoing.First().DeltaPoint.X > ongoing.Last().DeltaPoint.X);
                TouchData finish = flick.Last();
                Assert.Equal(FlickMode.Finish, finish.FlickMode);
                // The finish carries the sum of the ongoing steps, and its main point is the
                // release point moved by that sum.
                Assert.Equal(ongoing.Sum(d => d.DeltaPoint.X), finish.DeltaPointFinish.X);
                Assert.Equal(160 + finish.DeltaPointFinish.X, finish.MainPoint.X);
                Assert.Equal("TouchFinished", r.Lines.Last());
                // TouchFinished comes once, only after the flick's finish.
                Assert.Single(r.Lines, "TouchFinished");
            }
        }

        [Fact]
        public void ANewTouchEndsARunningFlickFirst()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                r.Move(0, 130, 100);
                r.Move(0, 160, 100);
                r.Up(0, 160, 100);
                // After 100 ms the flick is still running when the next finger comes down.
                Recorder.Pump(100);
                r.Down(0, 50, 50);
                Assert.Equal(FlickMode.Finish, r.Data.Last().FlickMode);
                // The flick finish, TouchFinished and the new start come in that order.
                Assert.Equal(new[] { "Pan", "TouchFinished", "TouchStarting (50, 50)" }, r.Lines.Skip(r.Lines.Count - 3));
            }
        }

        [Fact]
        public void ASlowPanEndsWithoutAFlick()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                // Steps of 8 px are too slow to flick on release.
                for (int x = 108; x <= 140; x += 8)
                {
                    r.Move(0, x, 100);
                }
                r.Up(0, 140, 100);
                // With no flick, the touch finishes at the release itself.
                Assert.Equal("TouchFinished", r.Lines.Last());
                Recorder.Pump(300);
                Assert.All(r.Data, d => Assert.Equal(FlickMode.None, d.FlickMode));
                Assert.Single(r.Lines, "TouchFinished");
            }
        }

        [Fact]
        public void TwoFingersPinchAndAThirdChangesNothing()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                r.Down(1, 200, 100);
                r.Down(2, 400, 400);
                r.Move(2, 500, 500);
                r.Move(1, 300, 100);
                // Only the move of finger 1 raises an event; the third finger's move is ignored.
                TouchData pinch = r.Data.Single();
                // The span across grows from 100 to 200 px, so XScale is 2; the y span does not
                // change and YScale stays 1.
                Assert.Equal(new[] { 2.0, 1.0 }, new[] { pinch.XScale, pinch.YScale });
                // The middle of the two fingers: (100 + 300) / 2 = 200.
                Assert.Equal(new TouchCoordinate(200, 100), pinch.MainPoint);
                Assert.Equal(2, pinch.NumberOfTouchPoints);
                Assert.Equal(GestureMode.PinchX, pinch.GestureMode);
                Assert.Equal("(100, 100) (300, 100)", string.Join(" ", pinch.RawPoint1, pinch.RawPoint2));
                r.Up(1, 300, 100);
                // Lifting one of the two fingers ends the pinch with a finish that keeps the last
                // scale.
                Assert.Equal(FlickMode.Finish, r.Data[1].FlickMode);
                Assert.Equal(2.0, r.Data[1].XScaleFinish);
                r.Up(0, 100, 100);
                Recorder.Pump(1000);
                // The second and third downs raise no TouchStarting.
                Assert.Equal(new[] { "TouchStarting (100, 100)", "Pinch", "Pinch", "TouchFinished" }, r.Lines);
            }
        }

        [Fact]
        public void HandleEndEventEndsATouchAsAReleaseWould()
        {
            using (Recorder r = new Recorder())
            {
                r.Down(0, 100, 100);
                r.Move(0, 112, 100);
                r.Move(0, 118, 100);
                r.Controller.HandleEndEvent();
                Assert.Equal("TouchFinished", r.Lines.Last());
                // With no touch running, a second end raises nothing more.
                r.Controller.HandleEndEvent();
                Assert.Single(r.Lines, "TouchFinished");
            }
        }
    }
}
