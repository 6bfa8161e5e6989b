/*
 * Checks loading, parsing, editing and SubRip export of subtitle collections, plus the order the
 * action comparer gives. File-based tests write SubRip text to a temporary file, load it, then
 * delete the file before asserting on the result.
 */
using System.Collections.Generic;
using System.IO;
using NSubtitles;
using Xunit;

namespace NSubtitles.Tests
{
    public class SubtitlesTests
    {
        private static string WriteTemp(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void LoadsSrtFileInBeginOrder()
        {
            // The later subtitle comes first and the second block uses CRLF endings, so the
            // asserts check that loading sorts by begin and accepts both line endings;
            // 00:01:02,500 becomes 62 × 1000 + 500 = 62500 ms.
            string path = WriteTemp(
                "1\n00:01:02,500 --> 00:01:04,000\nLater\n\n" +
                "2\r\n00:00:01,000 --> 00:00:02,250\r\nFirst line\r\nSecond line\r\n\r\n");

            CSubtitles subs = new CSubtitles(path);
            File.Delete(path);

            Assert.Equal(2, subs.Count);
            Assert.Equal("First line\nSecond line", subs[0].Text);
            Assert.Equal(1000, subs[0].Begin.Time);
            Assert.Equal(2250, subs[0].End.Time);
            Assert.Equal("Later", subs[1].GetText());
            Assert.Equal(62500, subs[1].Begin.Time);
            Assert.Equal(64000, subs[1].End.Time);
        }

        [Fact]
        public void ParserSkipsBadLinesAndKeepsBlocksAfterGapsAndLastBlock()
        {
            // The "not a number" line has no valid index, block 4 has an unreadable time, and the
            // last block ends without a blank line; the parser must drop the first two and keep
            // the rest.
            string path = WriteTemp(
                "1\n00:00:01,000 --> 00:00:02,000\nfirst\n\n" +
                "not a number\n" +
                "3\n00:00:03,000 --> 00:00:04,000\nafter gap\n\n" +
                "4\n00:00:0x,000 --> 00:00:06,000\nbad time\n\n" +
                "5\n00:00:07,000 --> 00:00:08,000\nlast");

            List<Subtitle> subs = SubRipParser.ParseSrtFile(path);
            File.Delete(path);

            Assert.Equal(new[] { "first", "after gap", "last" }, subs.ConvertAll(sub => sub.Text));
            Assert.Equal(7000, subs[2].Begin.Time);
        }

        [Fact]
        public void BuildsAndEditsCollection()
        {
            CSubtitles subs = new CSubtitles();
            subs.Add(3000, 4000, "c");
            subs.Add(new Subtitle(1000, 2000, "a"));
            CSubtitles other = new CSubtitles();
            other.Add(2000, 2500, "b");
            other.Add(5000, 6000, "d");
            subs.Insert(other);

            Assert.Equal(4, subs.Count);
            Assert.Equal(new[] { "a", "b", "c", "d" },
                new[] { subs[0].Text, subs[1].Text, subs.GetByIndex(2).Text, subs.GetByIndex(3).Text });

            // After sorting, index 1 holds "b", so removing it moves "c" down to index 1.
            subs.Remove(1);
            Assert.Equal(3, subs.Count);
            Assert.Equal("c", subs[1].Text);

            subs.RemoveAll();
            Assert.Equal(0, subs.Count);
        }

        [Fact]
        public void ExportWritesUnpaddedTimesThatLoadBack()
        {
            CSubtitles subs = new CSubtitles();
            subs.Add(62005, 3723004, "two\nlines");
            subs.Add(500, 1500, "one");
            string path = Path.GetTempFileName();

            subs.ExportToSubRipFile(path);
            string[] lines = File.ReadAllLines(path);
            CSubtitles loaded = new CSubtitles(path);
            File.Delete(path);

            // Times are written without zero padding: 62005 ms is 1 min 2 s 5 ms, giving 0:1:2,5,
            // and 3723004 is 3600000 + 120000 + 3000 + 4, giving 1:2:3,4; blocks are numbered in
            // begin order.
            Assert.Equal(new[] { "1", "0:0:0,500 --> 0:0:1,500", "one", "",
                "2", "0:1:2,5 --> 1:2:3,4", "two", "lines", "" }, lines);
            Assert.Equal(2, loaded.Count);
            Assert.Equal(62005, loaded[1].Begin.Time);
            Assert.Equal(3723004, loaded[1].End.Time);
            Assert.Equal("two\nlines", loaded[1].Text);
        }

        [Fact]
        public void EndSortsAfterBeginAtSameTime()
        {
            IComparer<SubtitleAction> comparer = new SubtitleActionComparer();
            Subtitle earlier = new Subtitle(100, 300, "earlier");
            Subtitle later = new Subtitle(300, 500, "later");

            // An End and a Begin at the same 300 ms must sort with the Begin first.
            Assert.True(comparer.Compare(earlier.End, later.Begin) > 0);
            Assert.True(comparer.Compare(later.Begin, earlier.End) < 0);
            Assert.True(comparer.Compare(earlier.Begin, later.Begin) < 0);
        }
    }
}
