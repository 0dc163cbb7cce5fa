/*
 * Word carries one token with its surrounding prefix and suffix, and WordsCollection is a typed
 * list of them that HtmlTextParser fills and Merger indexes. Diff equality goes by token text
 * alone, while list lookups go by reference.
 */
using System;
using System.Collections;


namespace FMRadio.Core
{
    internal class Word : IComparable
    {
        private String _word = String.Empty;
        private String _prefix = String.Empty;
        private String _suffix = String.Empty;

        public Word()
        {
            this._word = String.Empty;
            this._prefix = String.Empty;
            this._suffix = String.Empty;
        }

        public Word(String word, String prefix, String suffix)
        {
            this._word = word;
            this._prefix = prefix;
            this._suffix = suffix;
        }

        public String word
        {
            get
            {
                return this._word;
            }
            set
            {
                this._word = value;
            }
        }

        public String Prefix
        {
            get
            {

                return this._prefix;
            }
            set
            {
                this._prefix = value;
            }
        }

        public String Suffix
        {
            get
            {
                return this._suffix;
            }
            set
            {
                this._suffix = value;
            }
        }

        public String reconstruct()
        {
            return this._prefix + this._word + this._suffix;
        }

        /// <summary>
        /// Example: Word "b" with prefix "&lt;i&gt;" and suffix " " under Added tags gives
        /// "&lt;i&gt;", the green span start, "b", then "&lt;/span&gt; ".
        /// </summary>
        public String reconstruct(String beginTag, String endTag)
        {
            return this._prefix + beginTag + this._word + endTag + this._suffix;
        }

        /// <summary>
        /// Compares only the token text, using culture-sensitive String.CompareTo, so "x" with
        /// prefix "&lt;b&gt;" equals plain "x " in the diff. A non-Word argument throws
        /// ArgumentException.
        /// </summary>
        public Int32 CompareTo(object obj)
        {
            if (obj is Word)
                return this._word.CompareTo(((Word)obj).word);
            else
                throw new ArgumentException("The obj is not a Word", obj.ToString());
        }
    }

    internal class WordsCollection : CollectionBase
    {

        public WordsCollection()
            : base()
        {
        }

        /// <summary>
        /// Items that are not Word are skipped without error.
        /// </summary>
        public WordsCollection(ArrayList list)
            : base()
        {
            foreach (Object t in list)
            {
                if (t is Word)
                    this.List.Add(t);
            }
        }

        public Int32 Add(Word item)
        {
            return this.List.Add(item);
        }

        public void Insert(Int32 index, Word item)
        {
            this.List.Insert(index, item);
        }

        /// <summary>
        /// Remove, Contains and IndexOf go through the inner list, which uses Equals. Word does not
        /// override it, so these match only the same instance.
        /// </summary>
        public void Remove(Word item)
        {
            this.List.Remove(item);
        }

        public Boolean Contains(Word item)
        {
            return this.List.Contains(item);
        }

        public Int32 IndexOf(Word item)
        {
            return this.List.IndexOf(item);
        }

        public Word this[Int32 index]
        {
            get
            {
                return (Word)this.List[index];
            }
            set
            {
                this.List[index] = value;
            }
        }

        /// <summary>
        /// Appends this list's items from index to the end onto col; index is a position in this
        /// list, not in col. Example: index 2 on five items appends items 2, 3 and 4.
        /// </summary>
        public void CopyTo(WordsCollection col, Int32 index)
        {
            for (Int32 i = index; i < this.List.Count; i++)
            {
                col.Add(this[i]);
            }
        }

        public void CopyTo(WordsCollection col)
        {
            this.CopyTo(col, 0);
        }
    }
}
