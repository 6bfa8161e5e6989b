using System.Collections.Generic;
using System.Threading;
using NSubtitles;

namespace NSubtitles.Tests
{
    /// <summary>
    /// The caller's part in the tests: records each callback as "B:text" or "E:text".
    /// </summary>
    public class RecordingOwner : SubtitleOwnerIface
    {
        private readonly List<string> log = new List<string>();

        public override void SubtitleActionCallback(SubtitleActionE action, string text)
        {
            lock (log)
            {
                log.Add((action == SubtitleActionE.SubtitleBegin ? "B:" : "E:") + text);
                Monitor.PulseAll(log);
            }
        }

        /// <summary>
        /// Waits for count callbacks, giving up when none arrives for five seconds, then a little
        /// longer so that any extra one shows, and returns all received so far.
        /// </summary>
        public string[] WaitFor(int count)
        {
            lock (log)
            {
                while (log.Count < count)
                {
                    if (!Monitor.Wait(log, 5000))
                        break;
                }
            }
            Thread.Sleep(300);
            lock (log)
            {
                return log.ToArray();
            }
        }
    }
}
