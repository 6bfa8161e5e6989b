/*
 * Models a subtitle as text with a Begin and an End action. Each action holds its time in
 * milliseconds and a link back to the subtitle. The comparers order these objects in time-sorted
 * lists. SubtitleIface lets an action reach its text, and SubtitleOwnerIface is the receiver
 * called with an action kind and a text.
 */
using System.Collections;
using System.Collections.Generic;

namespace NSubtitles
{
    public enum SubtitleActionE : int
    {
        SubtitleInvalid = 0,
        SubtitleBegin = 1,
        SubtitleEnd = 2,
    }

    public class Subtitle : SubtitleIface
    {
        public SubtitleAction Begin;
        public SubtitleAction End;
        public string Text;

        public Subtitle()
        {
            // A subtitle built without times gets two Invalid actions at time 0 and empty text.
            Begin = new SubtitleAction(0, SubtitleActionE.SubtitleInvalid, this);
            End = new SubtitleAction(0, SubtitleActionE.SubtitleInvalid, this);
            Text = string.Empty;
        }

        public Subtitle(long begin, long end, string text)
        {
            // Both actions point back to this subtitle, so code holding only an action can still
            // get the text through GetText.
            Begin = new SubtitleAction(begin, SubtitleActionE.SubtitleBegin, this);
            End = new SubtitleAction(end, SubtitleActionE.SubtitleEnd, this);
            Text = string.Format("{0}", text);
        }

        ~Subtitle()
        {
            Begin = null;
            End = null;
            Text = null;
        }

        public override string GetText()
        {
            return Text;
        }
    }

    public class SubtitleAction
    {
        public long Time;
        public SubtitleActionE Action;
        public SubtitleIface Subtitle;

        public SubtitleAction(long time, SubtitleActionE action, SubtitleIface subtitle)
        {
            Time = time;
            Action = action;
            Subtitle = subtitle;
        }
    }

    /// <summary>
    /// Orders subtitle actions by time.
    /// </summary>
    public class SubtitleActionComparer : IComparer<SubtitleAction>
    {
        public SubtitleActionComparer() { }
        int IComparer<SubtitleAction>.Compare(SubtitleAction x, SubtitleAction y)
        {
            int ret = (int)(x.Time - y.Time);
            
            // Actions at the same time never compare equal, so a sorted list accepts them all.
            // When x is an End and y a Begin, the End sorts after it; any other pair at one time
            // puts x first. For example, an End at 5000 and a Begin at 5000 come out as Begin,
            // then End.
            if (ret == 0)
            {
                if ((x.Action == SubtitleActionE.SubtitleEnd) &&
                    (y.Action == SubtitleActionE.SubtitleBegin))
                {
                    ret = 1;
                }
                else
                {
                    ret = -1;
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Orders subtitles by begin time.
    /// </summary>
    public class SubtitleComparer : IComparer<Subtitle>
    {
        public SubtitleComparer() { }
        int IComparer<Subtitle>.Compare(Subtitle x, Subtitle y)
        {
            int ret = (int)(x.Begin.Time - y.Begin.Time);
            
            // Equal begin times give -1 instead of 0, so subtitles that start together are all
            // kept rather than rejected as duplicate keys.
            if (ret == 0)
            {
                return -1;
            }

            return ret;
        }
    }


    public abstract class SubtitleIface
    {
        public abstract string GetText();
    }

    public abstract class SubtitleOwnerIface
    {
        public abstract void
           SubtitleActionCallback(
                SubtitleActionE action,
                string text);
    }
}
