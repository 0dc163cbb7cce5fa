/*
 * Builds an HTML view of the changes from one HTML text to another. Both texts are split into
 * words, and a bidirectional middle-snake search finds the shortest word-level edit script.
 * doMerge trims the common head and tail, finds a middle snake, and recurses on the parts before
 * and after it. Deleted words from the original are struck through and inserted ones highlighted,
 * and unchanged words are always taken from the modified text, so its tags and spacing win.
 */
using System;
using System.Text;

namespace FMRadio.Core
{
    public class Merger
    {
        private WordsCollection _original;
        private WordsCollection _modified;
        /// <summary>
        /// Scratch arrays shared by every findMiddleSnake call in a merge, keyed by diagonal k = x
        /// - y. fwdVector[k] is the furthest x a forward path has reached on k, and bwdVector[k] is
        /// the smallest x a backward path has reached.
        /// </summary>
        private IntVector fwdVector;
        private IntVector bwdVector;

        public Merger(String original, String modified)
        {
            this._original = HtmlTextParser.parse(original);
            this._modified = HtmlTextParser.parse(modified);
            // Sized by the total word count N, so keys -N..N cover every diagonal a search can use
            // plus the sentinel slots just beyond its range.
            this.fwdVector = new IntVector(this._original.Count + this._modified.Count);
            this.bwdVector = new IntVector(this._original.Count + this._modified.Count);
        }

        public Int32 WordsInOriginalFile
        {
            get
            {
                return this._original.Count;
            }
        }

        public Int32 WordsInModifiedFile
        {
            get
            {
                return this._modified.Count;
            }
        }

        /// <summary>
        /// Forward paths grow from the top-left corner of the src×des box and backward paths from
        /// the bottom-right, one edit more per round d, until they overlap on a diagonal. Returns
        /// the run of equal words where they met, possibly empty, with SES_Length as the edit
        /// count. The loop ends only by return.
        /// </summary>
        private MiddleSnake findMiddleSnake(Sequence src, Sequence des)
        {
            Int32 d = 0;
            Int32 x;
            Int32 y;
            MiddleSnake middle = new MiddleSnake();

            // dmin and dmax are the lowest and highest diagonals in the box, and fmid and bmid are
            // the diagonals of its start and end corners. Example: src 0..3 and des 0..2 give dmin
            // -2, dmax 3, fmid 0, bmid 1.
            Int32 dmin = src.StartIndex - des.EndIndex;
            Int32 dmax = src.EndIndex - des.StartIndex;
            Int32 fmid = src.StartIndex - des.StartIndex;
            Int32 bmid = src.EndIndex - des.EndIndex;

            Int32 fmin = fmid;
            Int32 fmax = fmid;
            Int32 bmin = bmid;
            Int32 bmax = bmid;

            // With an odd corner difference the paths first meet during a forward step, with an
            // even one during a backward step, so only that direction checks for overlap; in the
            // example the difference, -1, is odd.
            Boolean odd = ((fmid - bmid) & 1) == 1;

            this.fwdVector[fmid] = src.StartIndex;
            this.bwdVector[bmid] = src.EndIndex;
            // forward and backward searches alternate until their paths overlap
            for (d = 1; ; d++)
            {
                // Extending the forwards D-paths.
                if (fmin > dmin)
                {
                    // Widens the range by one diagonal and puts -1 on the next diagonal out, so
                    // the choice below never extends from outside. At the box edge the range
                    // shrinks instead, keeping k on the right parity.
                    this.fwdVector[--fmin - 1] = -1;
                }
                else
                {
                    fmin++;
                }
                if (fmax < dmax)
                {
                    this.fwdVector[++fmax + 1] = -1;
                }
                else
                {
                    fmax--;
                }

                for (Int32 k = fmax; k >= fmin; k -= 2)
                {
                    // Extends from whichever neighbour got further: from k-1 by skipping one
                    // original word (x+1), or from k+1 by taking one modified word (same x, so y
                    // grows).
                    if (this.fwdVector[k - 1] >= this.fwdVector[k + 1])
                    {
                        x = this.fwdVector[k - 1] + 1;
                    }
                    else
                    {
                        x = this.fwdVector[k + 1];
                    }
                    y = x - k;
                    middle.Source.StartIndex = x;
                    middle.Destination.StartIndex = y;

                    while (x < src.EndIndex && y < des.EndIndex && this._original[x].CompareTo(this._modified[y]) == 0)
                    {
                        x++; y++;
                    }
                    this.fwdVector[k] = x;

                    // Overlap happens when the forward end on k has reached the backward end on
                    // the same diagonal, giving a script of 2d-1 edits.
                    if (odd && k >= bmin && k <= bmax && x >= this.bwdVector[k])
                    {
                        middle.Source.EndIndex = x;
                        middle.Destination.EndIndex = y;
                        middle.SES_Length = 2 * d - 1;
                        return middle;
                    }
                }

                // Extending the backwards D-paths.
                if (bmin > dmin)
                {
                    // Same widening for backward paths, with Int32.MaxValue as the sentinel
                    // because backward paths prefer the smaller x.
                    this.bwdVector[--bmin - 1] = Int32.MaxValue;
                }
                else
                {
                    bmin++;
                }

                if (bmax < dmax)
                {
                    this.bwdVector[++bmax + 1] = Int32.MaxValue;
                }
                else
                {
                    bmax--;
                }

                for (Int32 k = bmax; k >= bmin; k -= 2)
                {
                    // Mirror of the forward step: move left from k+1 by one original word, or take
                    // k-1's x, then slide back over equal words.
                    if (this.bwdVector[k - 1] >= this.bwdVector[k + 1])
                    {
                        x = this.bwdVector[k + 1] - 1;
                    }
                    else
                    {
                        x = this.bwdVector[k - 1];
                    }
                    y = x - k;
                    middle.Source.EndIndex = x;
                    middle.Destination.EndIndex = y;
                    while (x > src.StartIndex && y > des.StartIndex && this._original[x - 1].CompareTo(this._modified[y - 1]) == 0)
                    {
                        x--; y--;
                    }
                    this.bwdVector[k] = x;

                    if (!odd && k >= fmin && k <= fmax && x <= this.fwdVector[k])
                    {
                        middle.Source.StartIndex = x;
                        middle.Destination.StartIndex = y;
                        middle.SES_Length = 2 * d;
                        return middle;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the marked-up HTML for src against des. src and des are narrowed in place while
        /// the common head and tail are stripped, so each call gets its own Sequence objects.
        /// Example: "a b c" against "a x c" strips "a" and "c", leaves one word on each side, and
        /// writes "a ", b struck out, x highlighted, then "c".
        /// </summary>
        private String doMerge(Sequence src, Sequence des)
        {
            MiddleSnake middle;
            Sequence SES_L, SES_U, SER_L, SER_U, TS0, TSn;

            StringBuilder sb = new StringBuilder();
            String snakeEnd = String.Empty;
            // TS0 is the initial common sequence on the upper left
            Int32 preStart = des.StartIndex;

            // meet a match on src and des, move on
            while (src.StartIndex < src.EndIndex && des.StartIndex < des.EndIndex && this._original[src.StartIndex].CompareTo(this._modified[des.StartIndex]) == 0)
            {
                src.StartIndex++;
                des.StartIndex++;
            }
            // we are now going to meet the first unmatch on src or des.
            // TS0, the common sequence, is from preStart(des) to des.
            // we can construct html for it without comment off or added
            if (des.StartIndex > preStart)
            {
                TS0 = new Sequence(preStart, des.StartIndex);
                sb.Append(constructText(TS0, SequenceStatus.NoChange));
            }
            // preStart now holds the end of des before the tail is trimmed.
            preStart = des.EndIndex;
            // TSn is the final common sequence on the lower right.
            // we just move the tail back a little
            // and preStart will contain the start of snake end
            while (src.StartIndex < src.EndIndex && des.StartIndex < des.EndIndex && this._original[src.EndIndex - 1].CompareTo(this._modified[des.EndIndex - 1]) == 0)
            {
                src.EndIndex--;
                des.EndIndex--;
            }
            // if we have moved back a little, we make the common part of snake end
            if (des.EndIndex < preStart)
            {
                TSn = new Sequence(des.EndIndex, preStart);
                snakeEnd = constructText(TSn, SequenceStatus.NoChange);
            }

            Int32 src_length = src.EndIndex - src.StartIndex;
            Int32 des_length = des.EndIndex - des.StartIndex;

            // if (src is same to des) return common snake;
            if (src_length < 1 && des_length < 1)
            {
                return sb.Append(snakeEnd).ToString();
            }

            // if (src is empty) return all inserted;
            if (src_length < 1)
            {
                sb.Append(constructText(des, SequenceStatus.Inserted));
                sb.Append(snakeEnd);
                return sb.ToString();
            }

            // if (des is empty) return all deleted;
            if (des_length < 1)
            {
                sb.Append(constructText(src, SequenceStatus.Deleted));
                sb.Append(snakeEnd);
                return sb.ToString();
            }

            // if (both are 1 word) return delete + insert;
            if (des_length == 1 && src_length == 1)
            {
                sb.Append(constructText(src, SequenceStatus.Deleted));
                sb.Append(constructText(des, SequenceStatus.Inserted));
                sb.Append(snakeEnd);
                return sb.ToString();
            }

            // Reached only with both ranges non-empty and at least one of them longer than one
            // word.
            middle = this.findMiddleSnake(src, des);

            // if (length of SES is greater than 1) merge head and tail
            if (middle.SES_Length > 1)
            {
                // More than one edit: split around the snake and merge the part before it and the
                // part after it separately. The snake itself is unchanged text and is written from
                // the modified side.
                SES_L = new Sequence(src.StartIndex, middle.Source.StartIndex);
                SER_L = new Sequence(des.StartIndex, middle.Destination.StartIndex);
                SES_U = new Sequence(middle.Source.EndIndex, src.EndIndex);
                SER_U = new Sequence(middle.Destination.EndIndex, des.EndIndex);
                sb.Append(this.doMerge(SES_L, SER_L));
                // if (snake is not empty)
                if (middle.Source.StartIndex < middle.Source.EndIndex)
                {
                    sb.Append(this.constructText(middle.Destination, SequenceStatus.NoChange));
                }
                sb.Append(this.doMerge(SES_U, SER_U));
                sb.Append(snakeEnd);
                return sb.ToString();
            }

            // We couldn't find a non-trivial LCS,
            // so we print the minimum edit sequence: Delete all X, and Insert Y,
            // with a preference for inserting in the longer
            // sequence and leaving a common word in the shorter one intact.

            if (src_length > des_length)
            {
                // With a single edit, a longer src means a deletion and otherwise an insertion.
                // Each side writes the edited words located from the snake's start, then the
                // snake's words from the modified text.
                if (src.StartIndex != middle.Source.StartIndex)
                {
                    SES_L = new Sequence(src.StartIndex, middle.Source.StartIndex);
                    sb.Append(this.constructText(SES_L, SequenceStatus.Deleted));
                    sb.Append(this.constructText(middle.Destination, SequenceStatus.NoChange));
                }
                else
                {
                    SES_U = new Sequence(middle.Source.StartIndex, src.EndIndex);
                    sb.Append(this.constructText(SES_U, SequenceStatus.Deleted));
                    sb.Append(this.constructText(middle.Destination, SequenceStatus.NoChange));
                }
            }
            else
            {
                if (des.StartIndex != middle.Destination.StartIndex)
                {
                    SER_L = new Sequence(des.StartIndex, middle.Destination.StartIndex);
                    sb.Append(this.constructText(SER_L, SequenceStatus.Inserted));
                    sb.Append(this.constructText(middle.Destination, SequenceStatus.NoChange));
                }
                else
                {
                    SER_U = new Sequence(middle.Destination.EndIndex, des.EndIndex);
                    sb.Append(this.constructText(SER_U, SequenceStatus.Inserted));
                    sb.Append(this.constructText(middle.Destination, SequenceStatus.NoChange));
                }
            }

            sb.Append(snakeEnd);
            return sb.ToString();
        }

        /// <summary>
        /// Deleted indexes the original list and wraps words in CommentOff tags; Inserted and
        /// NoChange index the modified list. Tags go inside each word's prefix and suffix, so
        /// spacing and surrounding HTML stay outside the marks.
        /// </summary>
        private String constructText(Sequence seq, SequenceStatus status)
        {
            StringBuilder sbFormattedHtml = new StringBuilder();
            switch (status)
            {
                case SequenceStatus.Deleted:
                    for (Int32 i = seq.StartIndex; i < seq.EndIndex; i++)
                    {
                        sbFormattedHtml.Append(this._original[i].reconstruct(CommentOff.BeginTag, CommentOff.EndTag));
                    }
                    break;

                case SequenceStatus.Inserted:
                    for (Int32 i = seq.StartIndex; i < seq.EndIndex; i++)
                    {
                        sbFormattedHtml.Append(this._modified[i].reconstruct(Added.BeginTag, Added.EndTag));
                    }
                    break;

                case SequenceStatus.NoChange:
                    for (Int32 i = seq.StartIndex; i < seq.EndIndex; i++)
                    {
                        sbFormattedHtml.Append(this._modified[i].reconstruct());
                    }
                    break;

                default:
                    break;
            }
            return sbFormattedHtml.ToString();
        }

        public String merge()
        {
            Sequence original = new Sequence(0, this._original.Count);
            Sequence modified = new Sequence(0, this._modified.Count);
            return this.doMerge(original, modified);
        }
    }
}
