/*
 * Splits HTML text into Word objects for Merger to compare. Each Word holds one visible token plus
 * the whitespace, control characters, tags and &nbsp; around it as prefix and suffix, so joining
 * the Words' reconstruct() output in order rebuilds the input. Tags never become words themselves:
 * they pile up in the next word's prefix, and any left at the end form a Word with empty text.
 */
using System;
using System.Text.RegularExpressions;

namespace FMRadio.Core
{
    internal class HtmlTextParser
    {
        public static WordsCollection parse(String s)
        {
            Int32 pos = 0;
            Int32 startIndex;
            String prefix = String.Empty;
            String suffix = String.Empty;
            String word = String.Empty;

            WordsCollection words = new WordsCollection();
            while (pos < s.Length)
            {
                // parse prefix: prefix is tags and whitespaces between words.
                startIndex = pos;
                // += keeps any tag or &nbsp; already collected since the last word.
                while (pos < s.Length && (Char.IsControl(s[pos]) || Char.IsWhiteSpace(s[pos])))
                    pos++;
                prefix += s.Substring(startIndex, pos - startIndex);
                if (pos == s.Length)
                {
                    if (prefix != String.Empty)
                    {
                        words.Add(new Word("", prefix, ""));
                    }
                    break;
                }

                // parse <tag> word: read a tag as word.
                if (s[pos] == '<')
                {
                    startIndex = pos;
                    while (pos < s.Length && s[pos] != '>')
                        pos++;
                    // The closing > is included when found; an unclosed tag takes the rest of the
                    // string.
                    prefix += s.Substring(startIndex, pos - startIndex + (pos < s.Length ? 1 : 0));
                    if (pos == s.Length)
                    {
                        words.Add(new Word("", prefix, ""));
                        break;
                    }
                    else
                    {
                        // Steps past >, and the loop goes round again, so whitespace and further
                        // tags join the same prefix. Example: "Hello <b>world</b> !" gives "Hello"
                        // with suffix " ", "world" with prefix "<b>", and "!" with prefix "</b> ".
                        pos++;
                        if (pos == s.Length)
                        {
                            words.Add(new Word("", prefix, ""));
                            break;
                        }
                    }
                }

                // parse &#247; word: read a &#247; like expression as word.
                else if (s[pos] == '&')
                {
                    startIndex = pos;
                    // &nbsp; counts as spacing and joins the prefix instead of becoming a word.
                    if (pos + 6 < s.Length && s.Substring(startIndex, 6) == "&nbsp;")
                    {
                        prefix += "&nbsp;";
                        pos += 6;
                    }
                    else if (pos + 6 < s.Length && new Regex("&#[0-9]{3};").IsMatch(s.Substring(startIndex, 6)))
                    {
                        // A six-character numeric entity such as &#247; becomes its own word with
                        // the pending prefix and an empty suffix. The pattern spans the whole
                        // slice, so IsMatch tests all of it.
                        words.Add(new Word(s.Substring(startIndex, 6), prefix, ""));
                        prefix = String.Empty;
                        pos += 6;
                    }
                    else if (pos + 5 < s.Length && new Regex("&#[0-9]{2};").IsMatch(s.Substring(startIndex, 5)))
                    {
                        // Same for five-character entities such as &#39;.
                        words.Add(new Word(s.Substring(startIndex, 5), prefix, ""));
                        prefix = String.Empty;
                        pos += 5;
                    }
                    else
                    {
                        // parse word;
                        startIndex = pos;
                        // Any other & starts a word that runs to the next space or <, so "&amp;x"
                        // is one word. It may hold further & characters and does not go through
                        // processWord.
                        while (pos < s.Length && !Char.IsControl(s[pos]) && !Char.IsWhiteSpace(s[pos]) && s[pos] != '<')
                            pos++;
                        word = s.Substring(startIndex, pos - startIndex);

                        // parse suffix;
                        startIndex = pos;
                        while (pos < s.Length && (Char.IsControl(s[pos]) || Char.IsWhiteSpace(s[pos])))
                            pos++;
                        suffix += s.Substring(startIndex, pos - startIndex);

                        // print these words;
                        words.Add(new Word(word, prefix, suffix));
                        prefix = String.Empty;
                        suffix = String.Empty;
                    }
                }

                // other word
                else
                {
                    // parse word;
                    startIndex = pos;
                    // Plain words also stop at &, so "AT&T" becomes "AT" and then "&T" on the next
                    // pass.
                    while (pos < s.Length && !Char.IsControl(s[pos]) && !Char.IsWhiteSpace(s[pos]) && s[pos] != '<' && s[pos] != '&')
                        pos++;
                    word = s.Substring(startIndex, pos - startIndex);

                    // parse suffix;
                    startIndex = pos;
                    while (pos < s.Length && (Char.IsControl(s[pos]) || Char.IsWhiteSpace(s[pos])))
                        pos++;
                    suffix = s.Substring(startIndex, pos - startIndex);

                    // print these words;
                    processWord(words, prefix, word, suffix);
                    prefix = String.Empty;
                    suffix = String.Empty;
                }
            }
            return words;
        }

        /// <summary>
        /// Splits one plain word so that edge punctuation compares separately. A single character
        /// stays whole. A non-alphanumeric first character is peeled off, as in "(hello" → "(" +
        /// "hello". Otherwise trailing punctuation is peeled off, as in "hello," → "hello" + ",".
        /// Only one character and one rule apply, so "(hi)" gives "(" and "hi)".
        /// </summary>
        private static void processWord(WordsCollection words, String prefix, String word, String suffix)
        {
            Int32 length = word.Length;
            if (length == 1)
            {
                words.Add(new Word(word, prefix, suffix));
                return;
            }
            if (!Char.IsLetterOrDigit(word[0]))
            {
                words.Add(new Word(word[0].ToString(), prefix, ""));
                words.Add(new Word(word.Substring(1), "", suffix));
                return;
            }
            if (Char.IsPunctuation(word[length - 1]))
            {
                words.Add(new Word(word.Substring(0, length - 1), prefix, ""));
                words.Add(new Word(word[length - 1].ToString(), "", suffix));
                return;
            }
            words.Add(new Word(word, prefix, suffix));
            return;
        }
    }
}
