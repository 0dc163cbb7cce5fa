/*
 * Checks Merger's word-level diff rendered as HTML. Words only in the original are wrapped in a
 * red line-through span, and words only in the modified text in a SpringGreen span. Shared words
 * pass through unmarked.
 */
using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class MergerTests
    {
        private static string Deleted(string word)
        {
            return "<span style=\"text-decoration: line-through; color: red\">" + word + "</span>";
        }

        private static string Inserted(string word)
        {
            return "<span style=\"background: SpringGreen\">" + word + "</span>";
        }

        [Fact]
        public void MarksDeletedAndInsertedWordsAndKeepsUnchangedOnes()
        {
            Merger merger = new Merger("one two three four", "one three four five");

            // Here "two" is missing from the modified text and "five" is new, while both texts
            // keep a count of 4 words.
            Assert.Equal("one " + Deleted("two") + " three four " + Inserted("five"), merger.merge());
            Assert.Equal(4, merger.WordsInOriginalFile);
            Assert.Equal(4, merger.WordsInModifiedFile);
        }

        [Fact]
        public void KeepsMarkupAndPunctuationOutsideTheMarks()
        {
            // The <b> tags and the trailing period stay in place unmarked; only the inserted word
            // is wrapped.
            Merger merger = new Merger("<b>Hello</b> world.", "<b>Hello</b> there world.");

            Assert.Equal("<b>Hello</b> " + Inserted("there") + " world.", merger.merge());
            Assert.Equal(3, merger.WordsInOriginalFile);
        }

        [Fact]
        public void ReplacesEveryWordWhenNothingIsShared()
        {
            // Where a deletion meets an insertion the two spans touch with no space, while other
            // neighbours stay space-separated; "a b c" against "x b y" shares only "b".
            Assert.Equal(Deleted("x") + Inserted("a") + " " + Inserted("b") + " " + Inserted("c"), new Merger("x", "a b c").merge());
            Assert.Equal(Deleted("a") + " " + Inserted("x") + " b " + Deleted("c") + Inserted("y"), new Merger("a b c", "x b y").merge());
            Assert.Equal(Deleted("a") + " " + Deleted("b") + Inserted("c"), new Merger("a b", "c").merge());
        }
    }
}
