/*
 * Span tags that Merger wraps around changed words: CommentOff for deleted words (red
 * strike-through), Added for inserted words (green background).
 */
using System;

namespace FMRadio.Core
{
    class CommentOff 
    {
        public static String BeginTag = "<span style=\"text-decoration: line-through; color: red\">";
        public static String EndTag   = "</span>";
    }
    
    class Added 
    {
        public static String BeginTag = "<span style=\"background: SpringGreen\">";
        public static String EndTag   = "</span>";
    }
}
