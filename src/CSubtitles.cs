#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace NSubtitles
{
    /// <summary>
    /// Holds subtitles and their begin/end actions in time order and plays them back on one-shot
    /// timers, calling the owner at each action.
    /// </summary>
    public class CSubtitles
    {
        #region attributes

        private enum PlaybackState
        {
            Stopped = 0,
            Playing = 1
        }

        /// <summary>
        /// Every subtitle puts two entries here, its Begin and its End, so this list has twice as
        /// many entries as the subtitles list.
        /// </summary>
        private SortedList<SubtitleAction, SubtitleAction> subtitles_action;
        private SortedList<Subtitle, Subtitle> subtitles;
        private SubtitleActionComparer com_sa;
        private SubtitleComparer com_s;
        private SubtitleOwnerIface owner;
        private long ms;
        private PlaybackState state;
        private Timer timer;
        private long ms_at_play;
        private int last_sa;

        #endregion

        #region public_functions
        public CSubtitles()
        {
            Initialize();
        }

        public CSubtitles(string filename)
        {
            Initialize();

            foreach (Subtitle sub in SubRipParser.ParseSrtFile(filename))
            {
                subtitles.Add(sub, sub);
                subtitles_action.Add(sub.Begin, sub.Begin);
                subtitles_action.Add(sub.End, sub.End);
            }
        }

        private void Initialize()
        {
            com_sa = new SubtitleActionComparer();
            com_s = new SubtitleComparer();
            subtitles_action = new SortedList<SubtitleAction, SubtitleAction>(com_sa);
            subtitles = new SortedList<Subtitle, Subtitle>(com_s);
            owner = null;
            timer = null;
            ms = 0;
            ms_at_play = 0;
            last_sa = 0;
            state = PlaybackState.Stopped;
        }

        public void Add(Subtitle subtitle)
        {
            subtitles.Add(subtitle, subtitle);
            subtitles_action.Add(subtitle.Begin, subtitle.Begin);
            subtitles_action.Add(subtitle.End, subtitle.End);
        }

        public void Add(
                long begin,
                long end,
                string text)
        {
            Subtitle subtitle = new Subtitle(begin, end, text);
            subtitles.Add(subtitle, subtitle);
            subtitles_action.Add(subtitle.Begin, subtitle.Begin);
            subtitles_action.Add(subtitle.End, subtitle.End);
        }

        public void Insert(CSubtitles subtitles)
        {
            for (int i = 0; i < subtitles.Count; ++i)
            {
                Add(subtitles[i]);
            }
        }

        public void RemoveAll()
        {
            com_sa = new SubtitleActionComparer();
            com_s = new SubtitleComparer();
            subtitles_action = new SortedList<SubtitleAction, SubtitleAction>(com_sa);
            subtitles = new SortedList<Subtitle, Subtitle>(com_s);
        }

        public void Remove(int index)
        {
            SortedList<Subtitle, Subtitle> aux_subtitles = subtitles;

            subtitles_action = new SortedList<SubtitleAction, SubtitleAction>(com_sa);
            subtitles = new SortedList<Subtitle, Subtitle>(com_s);

            for (int i = 0; i < aux_subtitles.Count; ++i)
            {
                Subtitle sub = aux_subtitles.Keys[i];

                if (i != index)
                    Add(sub);
            }
        }

        public Subtitle GetByIndex(int index)
        {
            return subtitles.Keys[index];
        }
        public Subtitle this[int index]
        {
            get { return subtitles.Keys[index]; }
        }

        public int Count
        {
            get { return (subtitles.Keys.Count); }
        }

        public void SetOwner(SubtitleOwnerIface me)
        {
            owner = me;
        }

        public void ExportToSubRipFile(string filename)
        {
            List<Subtitle> subs = new List<Subtitle>();
            for (int i = 0; i < subtitles.Count; ++i)
            {
                subs.Add(subtitles.Keys[i]);
            }
            SubRipParser.WriteFile(filename, subs);
        }

        #region player
        public void Seek(long milliseconds_from_beginning)
        {
            // Cancels any pending timer; while Playing, playback goes on from the new position.
            bool was_playing = (state == PlaybackState.Playing);
            state = PlaybackState.Stopped;
            if (timer != null)
                timer.Dispose();
            ms = milliseconds_from_beginning;
            if (was_playing)
                Play();
        }

        public void Play()
        {
            // play_from returns -1 past the last action; an index error from it ends Play the
            // same way.
            try
            {
                last_sa = play_from(ms);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Nothing to do.
                return;
            }

            if (last_sa == -1)
            {
                // Final de la reproducción
                return;
            }

            long processms, wtime = GetTime();
            // ms_at_play is the tick count at which playback time zero would have been, so elapsed
            // playback time is always GetTime() - ms_at_play.
            ms_at_play = wtime - ms;

            Thread.Sleep(50);

            SubtitleAction sa = subtitles_action.Keys[last_sa];
            state = PlaybackState.Playing;
            // last_sa now points to the action after the one the timer will deliver; TimerEvent
            // reads from there.
            last_sa++;

            // Delay until the action is due; with ms = 0 and an action at 2000 this is 2000, and
            // actions already past are clamped to 10 ms so they still fire.
            processms = sa.Time - (wtime - ms_at_play);
            if (processms < 10)
                processms = 10;

            setTimer(processms, sa);
        }

        public void Pause()
        {
            // Saves the current playback position so a later Play resumes from it; Seek cancels the
            // pending timer. While not playing, the position saved before stays.
            if (state == PlaybackState.Playing)
            {
                state = PlaybackState.Stopped;
                Seek(GetTime() - ms_at_play);
            }
        }

        public void Stop()
        {
            state = PlaybackState.Stopped;
            Seek(0);
            last_sa = 0;
            ms = 0;
        }
        #endregion

        #endregion

        #region internal_functions

        /// <summary>
        /// Runs on a thread-pool thread for each scheduled action, reports it to the owner, then
        /// schedules the next action that should be shown.
        /// </summary>
        public void TimerEvent(object stateInfo)
        {
            if (state == PlaybackState.Playing)
            {
                SubtitleAction act_sa = (SubtitleAction)stateInfo;
                // Playback position follows the last action delivered, so Pause and Seek pick up
                // from here.
                ms = act_sa.Time;

                if (owner != null)
                    owner.SubtitleActionCallback(
                        act_sa.Action,
                        act_sa.Subtitle.GetText());

                bool next = true;

                while (next)
                {

                    // last_sa can be -1 or past the end; either way the chain of timers ends and
                    // no more callbacks arrive.
                    if ((last_sa < subtitles_action.Keys.Count) &&
                       (last_sa >= 0))
                    {
                        Trace.WriteLine("Last " + last_sa);

                        SubtitleAction next_sa = subtitles_action.Keys[last_sa];

                        last_sa++;

                        // Thanks to use two keys to avoid to user delays and false
                        // subtitles when admin do something like:
                        //  000:00.2300,000:05.3000
                        //  Text
                        //
                        //  000:03.0000,000:08.4000
                        //  Text2
                        //
                        // In this case we do not have to print the End of Text and the
                        // begin of Text2 in the middle of Text and Text2.
                        if (((next_sa.Subtitle.GetText().CompareTo(act_sa.Subtitle.GetText()) == 0) ||
                            (next_sa.Action != SubtitleActionE.SubtitleEnd) ||
                            (act_sa.Action != SubtitleActionE.SubtitleBegin)))
                        {

                            long processms, wtime = GetTime();

                            processms = next_sa.Time - (wtime - ms_at_play);

                            if (processms < 10)
                                processms = 10;

                            setTimer(processms,
                                     next_sa);

                            next = false;
                        }
                    }
                    else
                        next = false;
                }

            }
        }

        private void setTimer(long delay_ms, SubtitleAction action)
        {
            // Each action gets a new one-shot Timer; the field keeps only the latest, and the one
            // before it is released, which also cancels it if still pending.
            if (timer != null)
                timer.Dispose();
            timer = new Timer(new TimerCallback(TimerEvent), action, delay_ms, Timeout.Infinite);
        }

        private long GetTime()
        {
            // TickCount is an int in milliseconds and wraps after about 24.9 days of uptime, which
            // would upset the delays computed from it.
            return Environment.TickCount;
        }

        private int play_from(long ms)
        {
            int i = 0;

            // Finds the first action at or after ms; if that is an End, steps back to its matching
            // Begin so it fires again and the text shows mid-subtitle. Example: actions at 100
            // Begin and 500 End, ms 300 gives the Begin at 100.
            for (i = 0; (i < subtitles_action.Keys.Count) &&
                        (ms > subtitles_action.Keys[i].Time); ++i) { }

            if (i == subtitles_action.Keys.Count)
                // We are at the end of the list
                i = -1;
            else if (subtitles_action.Keys[i].Action == SubtitleActionE.SubtitleEnd)
                i = subtitles_action.IndexOfValue(((Subtitle)subtitles_action.Keys[i].Subtitle).Begin);

            return i;
        }

        #endregion

    }

}
