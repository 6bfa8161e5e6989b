/*
 * Reads and writes SubRip text. ParseSrtFile runs a three-state loop over the lines: a number,
 * then a time line, then text lines until a blank line. It collects one Subtitle per block, with
 * times in milliseconds. WriteFile prints the given list back in the same block layout, numbering
 * from 1. Both open the file by name and close it when done.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NSubtitles
{
    public class SubRipParser
    {
        private enum ParseState
        {
            SubNumber = 0,
            Time = 1,
            Text = 2
        }

        public SubRipParser() { }

        public static List<Subtitle> ParseSrtFile(string filename)
        {
            List<Subtitle> subs = new List<Subtitle>();
            int subtitle_number = 1;
            string text;
            StreamReader sr = new StreamReader(filename);
            long begin = 0, end = 0;
            string s;
            string[] ss;

            text = string.Empty;

            ParseState state = ParseState.SubNumber;
            
            while ((s = sr.ReadLine()) != null)
            {
                try { 
                    // A line that throws leaves the state unchanged. So in Time, a malformed line
                    // is skipped and the following line is tried as the time line instead.
                    switch (state)
                    {
                        case ParseState.SubNumber:
                            // A line that starts with a number starts a block, whatever the
                            // number, so a gap in the numbering or a malformed time line before
                            // it loses no later block.
                            subtitle_number = Convert.ToInt32(s.Split(new char[] { ':', ',', ' ' })[0], 10);
                            state = ParseState.Time;
                            break;
                        case ParseState.Time:
                            // Splitting "00:01:02,500 --> 00:01:04,000" gives nine parts: parts 0
                            // to 3 are the begin fields, part 4 is the arrow, and parts 5 to 8 are
                            // the end fields.
                            ss = s.Split(new char[] { ':', ',', ' ' });
                            // Hours, minutes, seconds and milliseconds add up to one millisecond
                            // count. For example, 0, 1, 2, 500 gives 60000 + 2000 + 500 = 62500.
                            begin = Convert.ToInt64(ss[0], 10) * TimeSpan.MillisecondsPerHour +
                                Convert.ToInt64(ss[1], 10) * TimeSpan.MillisecondsPerMinute +
                                Convert.ToInt64(ss[2], 10) * TimeSpan.MillisecondsPerSecond +
                                Convert.ToInt64(ss[3], 10);
                            end = Convert.ToInt64(ss[5], 10) * TimeSpan.MillisecondsPerHour +
                                Convert.ToInt64(ss[6], 10) * TimeSpan.MillisecondsPerMinute +
                                Convert.ToInt64(ss[7], 10) * TimeSpan.MillisecondsPerSecond +
                                Convert.ToInt64(ss[8], 10);
                            state = ParseState.Text;
                            break;
                        case ParseState.Text:
                            // A blank line closes the block even when no text line came before it,
                            // which gives a subtitle with empty text.
                            if (s.Length == 0)
                            {
                                subs.Add(new Subtitle(begin, end, text));
                                state = ParseState.SubNumber;
                                begin = 0;
                                end = 0;
                                text = string.Empty;
                            }
                            else if (text.Length != 0)
                            {
                                // Further text lines are joined with a newline, so a two-line cue
                                // stays one string.
                                text = string.Format("{0}\n{1}", text, s);
                            }
                            else
                            {
                                text = s;
                            }
                            break;
                    }
                }
                catch (Exception)
                {
                    // Lines that fail to parse are ignored.
                }
            }

            // A last block with no blank line after it is still added here.
            if (state == ParseState.Text)
            {
                subs.Add(new Subtitle(begin, end, text));
            }

            sr.Close();
            
            return subs;
        }

        public static void WriteFile(string filename, List<Subtitle> subs)
        {
            TextWriter tw = new StreamWriter(filename);
            int subtitle_number = 1;
            foreach (Subtitle sub in subs)
            {
                // Milliseconds become ticks so the hour, minute, second and millisecond parts can
                // be read off the TimeSpan.
                TimeSpan ts1 = new TimeSpan(sub.Begin.Time * TimeSpan.TicksPerMillisecond);
                TimeSpan ts2 = new TimeSpan(sub.End.Time * TimeSpan.TicksPerMillisecond);
                tw.WriteLine(subtitle_number.ToString());
                // Fields are written without zero padding, so 62500 ms comes out as 0:1:2,500; the
                // parser reads such unpadded numbers back the same way.
                tw.Write(ts1.Hours.ToString());
                tw.Write(":");
                tw.Write(ts1.Minutes.ToString());
                tw.Write(":");
                tw.Write(ts1.Seconds.ToString());
                tw.Write(",");
                tw.Write(ts1.Milliseconds.ToString());
                tw.Write(" --> ");
                tw.Write(ts2.Hours.ToString());
                tw.Write(":");
                tw.Write(ts2.Minutes.ToString());
                tw.Write(":");
                tw.Write(ts2.Seconds.ToString());
                tw.Write(",");
                tw.WriteLine(ts2.Milliseconds.ToString());
                // The blank line after the text ends the block, which is what ParseSrtFile looks
                // for to close a subtitle.
                tw.WriteLine(sub.Text);
                tw.WriteLine("");
                subtitle_number++;
            }
            tw.Close();
        }
    }
}
