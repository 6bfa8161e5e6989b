/*
 * Plays small collections in real time and checks, through a RecordingOwner, the exact order of
 * Begin and End callbacks around Play, Stop, Pause and Seek. Each test builds its collection with
 * Make, drives playback and waits for the expected number of callbacks, so any extra one also
 * shows in the compared list.
 */
using System.Threading;
using NSubtitles;
using Xunit;

namespace NSubtitles.Tests
{
    public class PlaybackTests
    {
        static PlaybackTests()
        {
            // The timers' callbacks run on the thread pool, which the test runner's blocked
            // threads would otherwise starve for hundreds of milliseconds at start.
            ThreadPool.SetMinThreads(8, 8);
        }

        /// <summary>
        /// Takes triplets of begin ms, end ms and text, so (400, 600, "b", 100, 300, "a") adds two
        /// subtitles; tests pass them out of order and still expect playback in begin order.
        /// </summary>
        private static CSubtitles Make(RecordingOwner owner, params object[] subs)
        {
            CSubtitles ret = new CSubtitles();
            for (int i = 0; i < subs.Length; i += 3)
            {
                ret.Add((int)subs[i], (int)subs[i + 1], (string)subs[i + 2]);
            }
            ret.SetOwner(owner);
            return ret;
        }

        [Fact]
        public void PlaysBeginsAndEndsInTimeAndStopRewinds()
        {
            RecordingOwner owner = new RecordingOwner();
            CSubtitles subs = Make(owner, 400, 600, "b", 100, 300, "a");

            subs.Play();
            Thread.Sleep(200);
            subs.Stop();
            subs.Play();

            // The first Play shows "a" at 100 ms, and Stop at 200 ms sends no End for it; the
            // second Play starts again from 0, so "a" begins a second time.
            Assert.Equal(new[] { "B:a", "B:a", "E:a", "B:b", "E:b" }, owner.WaitFor(5));
        }

        [Fact]
        public void NoEndOfEarlierSubtitleWhileLaterOneShows()
        {
            RecordingOwner owner = new RecordingOwner();
            CSubtitles subs = Make(owner, 200, 600, "two", 400, 800, "three");

            subs.Play();

            // "two" runs until 600 ms but "three" begins at 400 ms, so the expected list holds no
            // End for "two".
            Assert.Equal(new[] { "B:two", "B:three", "E:three" }, owner.WaitFor(3));
        }

        [Fact]
        public void ResumingMidSubtitleSendsItsBeginAgain()
        {
            RecordingOwner paused = new RecordingOwner();
            CSubtitles subs = Make(paused, 200, 700, "one");
            subs.Play();
            Thread.Sleep(400);
            subs.Pause();
            Thread.Sleep(400);
            subs.Pause();
            subs.Play();

            RecordingOwner sought = new RecordingOwner();
            CSubtitles other = Make(sought, 200, 700, "one");
            other.Seek(400);
            other.Play();

            Assert.Equal(new[] { "B:one", "B:one", "E:one" }, paused.WaitFor(3));
            Assert.Equal(new[] { "B:one", "E:one" }, sought.WaitFor(2));
        }

        [Fact]
        public void SeekDuringPlaybackGoesOnWithTheSubtitleShowingThere()
        {
            RecordingOwner owner = new RecordingOwner();
            CSubtitles subs = Make(owner, 200, 700, "two", 500, 1000, "three");

            subs.Play();
            Thread.Sleep(100);
            subs.Seek(800);

            Assert.Equal(new[] { "B:three", "E:three" }, owner.WaitFor(2));
        }

        [Fact]
        public void PauseAndQuickPlayGiveEachActionOnce()
        {
            RecordingOwner owner = new RecordingOwner();
            CSubtitles subs = Make(owner, 200, 700, "one", 900, 1400, "two",
                1100, 1900, "three", 2300, 2800, "four");

            subs.Play();
            Thread.Sleep(950);
            subs.Pause();
            Thread.Sleep(20);
            subs.Play();

            // The pause falls at 950 ms inside "two" (900 to 1400), and the quick Play must not
            // repeat B:two; "two" gets no End because "three" begins at 1100 ms while it shows.
            Assert.Equal(new[] { "B:one", "E:one", "B:two", "B:three", "E:three", "B:four", "E:four" },
                owner.WaitFor(7));
        }
    }
}
