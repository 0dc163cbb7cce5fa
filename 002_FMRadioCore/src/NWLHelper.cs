/*
 * Declares four entry points of a native helper library that take every string as an IntPtr.
 * CharSet.Ansi converts no IntPtr argument, so callers must pass pointers to text they have
 * already encoded themselves.
 */
using System;
using System.Runtime.InteropServices;   //DllImport
using System.Windows.Forms;

namespace FMRadio.Core
{
    public class NWLHelper
    {
        //判断NWL是否存在
        [DllImport("NewWordListv1.6Helper.dll", CharSet = CharSet.Ansi)]
        public static extern bool IsNWLReady(IntPtr dataFilePath);

        //判断单词是否已经收藏
        [DllImport("NewWordListv1.6Helper.dll", CharSet = CharSet.Ansi)]
        public static extern int IsInNWL(IntPtr headWord);

        //添加单词
        [DllImport("NewWordListv1.6Helper.dll", CharSet = CharSet.Ansi)]
        public static extern int InsertNWLPhrase(IntPtr headWord, IntPtr defi, IntPtr phonetic);

        //删除指定单词
        [DllImport("NewWordListv1.6Helper.dll", CharSet = CharSet.Ansi)]
        public static extern int DeletePhraseInNWL(IntPtr headWord);

    }
}
