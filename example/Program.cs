/*
 * Loads a SubRip file named on the command line, prints each subtitle with its begin and end in
 * milliseconds, then plays the collection in real time while PrintingOwner prints each callback
 * with the time since Play. The owner is set before Play so callbacks have a receiver, and its
 * clock starts just before Play so the printed times line up with subtitle times. An optional
 * second argument writes the collection back out as SubRip.
 */
using System;
using System.Diagnostics;
using System.Threading;
using NSubtitles;

namespace NSubtitlesExample
{
    /// <summary>
    /// The caller's part: prints each callback with the milliseconds since Play.
    /// </summary>
    public class PrintingOwner : SubtitleOwnerIface
    {
        public Stopwatch Clock = new Stopwatch();

        public override void SubtitleActionCallback(SubtitleActionE action, string text)
        {
            Console.WriteLine("{0,6} ms  {1,-5}  {2}", Clock.ElapsedMilliseconds,
                action == SubtitleActionE.SubtitleBegin ? "Begin" : "End",
                text.Replace("\n", " | "));
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Example input.srt [output.srt]");
                return 1;
            }

            CSubtitles subs = new CSubtitles(args[0]);
            long last_end = 0;
            for (int i = 0; i < subs.Count; ++i)
            {
                Subtitle sub = subs[i];
                Console.WriteLine("{0}: {1} --> {2}  {3}", i + 1, sub.Begin.Time, sub.End.Time,
                    sub.Text.Replace("\n", " | "));
                last_end = Math.Max(last_end, sub.End.Time);
            }

            PrintingOwner owner = new PrintingOwner();
            subs.SetOwner(owner);
            owner.Clock.Start();
            subs.Play();
            // last_end holds the latest End time seen, so sleeping 500 ms past it leaves room for
            // the final End callback to arrive before Stop.
            Thread.Sleep((int)last_end + 500);
            subs.Stop();

            if (args.Length > 1)
            {
                subs.ExportToSubRipFile(args[1]);
                Console.WriteLine("Exported {0} subtitles to {1}", subs.Count, args[1]);
            }
            return 0;
        }
    }
}
