using System;
using System.Windows.Threading;
using Keysight.XFramework.Presentation;

/// <summary>
/// Feeds a gesture script from standard input to a TouchController and prints each event it
/// raises. Lines: down ID X Y, move ID X Y, up ID X Y, wait MS (runs the dispatcher, so the timers
/// tick), end (HandleEndEvent).
/// </summary>
internal static class Program
{
    private static void Main()
    {
        TouchController controller = new TouchController();
        controller.Initialize();
        controller.TouchStarting += (s, e) => Console.WriteLine("TouchStarting " + e.Position);
        controller.SingleTap += (s, e) => Console.WriteLine("SingleTap " + e.Position);
        controller.DoubleTap += (s, e) => Console.WriteLine("DoubleTap " + e.Position);
        controller.LongPress += (s, e) => Console.WriteLine("LongPress " + e.Position);
        controller.Pan += (s, e) => Console.WriteLine(
            "Pan main {0} delta {1} total {2} finish {3} {4} flick {5}", e.Data.MainPoint, e.Data.DeltaPoint,
            e.Data.DeltaPointTotal, e.Data.DeltaPointFinish, e.Data.GestureMode, e.Data.FlickMode);
        controller.Pinch += (s, e) => Console.WriteLine(
            "Pinch main {0} scale {1:0.##} x {2:0.##} finish {3:0.##} x {4:0.##} angle {5:0.#} {6} flick {7} points {8} {9}",
            e.Data.MainPoint, e.Data.XScale, e.Data.YScale, e.Data.XScaleFinish, e.Data.YScaleFinish, e.Data.Angle,
            e.Data.GestureMode, e.Data.FlickMode, e.Data.RawPoint1, e.Data.RawPoint2);
        controller.TouchFinished += (s, e) => Console.WriteLine("TouchFinished");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            int[] numbers = new int[words.Length - 1];
            bool read = true;
            for (int i = 0; i < numbers.Length; i++)
            {
                read &= int.TryParse(words[i + 1], out numbers[i]);
            }
            string command = read ? words[0] + " " + numbers.Length : "";
            if (command == "down 3")
            {
                controller.HandleDownEvent(numbers[0], new TouchCoordinate(numbers[1], numbers[2]));
            }
            else if (command == "move 3")
            {
                controller.HandleMoveEvent(numbers[0], new TouchCoordinate(numbers[1], numbers[2]));
            }
            else if (command == "up 3")
            {
                controller.HandleUpEvent(numbers[0], new TouchCoordinate(numbers[1], numbers[2]));
            }
            else if (command == "wait 1" && numbers[0] >= 0)
            {
                Wait(numbers[0]);
            }
            else if (command == "end 0")
            {
                controller.HandleEndEvent();
            }
            else
            {
                Console.Error.WriteLine("cannot read: " + line);
            }
        }
        controller.Dispose();
    }

    /// <summary>
    /// Runs this thread's dispatcher for the given time.
    /// </summary>
    private static void Wait(int milliseconds)
    {
        DispatcherFrame frame = new DispatcherFrame();
        DispatcherTimer stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
        stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
        stop.Start();
        Dispatcher.PushFrame(frame);
    }
}
