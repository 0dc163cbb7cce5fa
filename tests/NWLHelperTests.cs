/*
 * Calls the NWLHelper functions, which take ANSI C strings as IntPtr. The tests check whether a
 * word-list file is ready and the insert, lookup and delete round trip for one phrase.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class NWLHelperTests
    {
        /// <summary>
        /// Copies text to an unmanaged ANSI buffer and passes its pointer to call. The buffer is
        /// freed in finally even if call throws, so the pointer is valid only during call.
        /// </summary>
        private static T WithAnsi<T>(string text, Func<IntPtr, T> call)
        {
            IntPtr ansi = Marshal.StringToHGlobalAnsi(text);
            try
            {
                return call(ansi);
            }
            finally
            {
                Marshal.FreeHGlobal(ansi);
            }
        }

        [Fact]
        public void IsReadyOnlyForAnExistingWordListFile()
        {
            string file = Path.GetTempFileName();
            // GetTempFileName creates the file, so readiness holds while the path exists and turns
            // false once it is deleted.
            Assert.True(WithAnsi(file, NWLHelper.IsNWLReady));
            File.Delete(file);
            Assert.False(WithAnsi(file, NWLHelper.IsNWLReady));
        }

        [Fact]
        public void InsertsChecksAndDeletesAWord()
        {
            Assert.Equal(0, WithAnsi("harbour", NWLHelper.IsInNWL));
            // The nested WithAnsi calls keep the word, definition and phonetic buffers alive until
            // InsertNWLPhrase returns, and it answers 1 on success.
            Assert.Equal(1, WithAnsi("harbour", word => WithAnsi("a sheltered port", defi => WithAnsi("ha:be", phonetic => NWLHelper.InsertNWLPhrase(word, defi, phonetic)))));
            Assert.Equal(1, WithAnsi("harbour", NWLHelper.IsInNWL));
            Assert.Equal(1, WithAnsi("harbour", NWLHelper.DeletePhraseInNWL));
            Assert.Equal(0, WithAnsi("harbour", NWLHelper.IsInNWL));
            // Deleting a word that is no longer present answers 0.
            Assert.Equal(0, WithAnsi("harbour", NWLHelper.DeletePhraseInNWL));
        }
    }
}
