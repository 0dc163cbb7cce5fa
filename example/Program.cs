using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using AxWMPLib;
using Engkoo.Ehc.Core;
using FMRadio.Core;
using SkyDriveSyncUtil;

namespace FenmeBex
{
    /// <summary>
    /// Does the host program's part: creates the libraries' classes and calls each job once,
    /// printing what comes back. The first argument is the text that the listener typed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string typed = args.Length > 0 ? args[0] : "";

            Console.WriteLine("== Channels");
            Dictionary<string, Radio> radios = null;
            RadioManager.GetRadios(ref radios);
            string firstItem = null;
            foreach (Radio radio in radios.Values)
            {
                Console.WriteLine("{0} {1} image {2}", radio.id, radio.title, RadioManager.GetRadioImage(radio.id));
                Dictionary<string, RadioItem> items = null;
                RadioManager.GetRadioItems(radio.id, ref items);
                foreach (RadioItem item in (items ?? new Dictionary<string, RadioItem>()).Values)
                {
                    Console.WriteLine("  {0} {1} image {2}", item.itemId, item.title, ItemManager.GetItemImage(item.itemId));
                    firstItem = firstItem ?? item.itemId;
                }
            }

            Console.WriteLine("== Albums");
            Dictionary<string, Album> albums = null;
            AlbumManager.GetAlbums(ref albums);
            foreach (Album album in albums.Values)
            {
                Console.WriteLine("{0} {1} image {2}", album.id, album.title, AlbumManager.GetAlbumImage(album.id));
                Dictionary<string, AlbumItem> items = null;
                AlbumManager.GetAlbumItems(album.id, ref items);
                foreach (AlbumItem item in items.Values)
                {
                    Console.WriteLine("  {0} {1} audio {2}", item.itemId, item.title, item.audioPath);
                }
            }

            Console.WriteLine("== Item {0}", firstItem);
            string originTxt = ItemManager.GetItemOriginTxt(firstItem);
            string audioUrl = ItemManager.GetItemAudioUrl(firstItem);
            Console.WriteLine("text: {0}\naudio path: {1}\naudio URL: {2}\nimage: {3}", originTxt, ItemManager.GetItemAudioPath(firstItem), audioUrl, ItemManager.GetItemImage(firstItem));
            ItemManager.SaveItems();
            Console.WriteLine("saved: {0}", Path.GetFullPath(IOUtility.AppDataDir + "\\FMRadio\\Items.xml"));
            Console.WriteLine("AppDataDir: {0}\nExeDir: {1}\nFenmeBexDir: {2}", IOUtility.AppDataDir, IOUtility.ExeDir, IOUtility.FenmeBexDir);

            Console.WriteLine("== Playback");
            int ticks = 0;
            MediaPlayer.Play(new AxWindowsMediaPlayer(), audioUrl, () => Interlocked.Increment(ref ticks), state => Console.WriteLine("state changed: {0}", state));
            Thread.Sleep(600);
            MediaPlayer.Pause();
            Thread.Sleep(200);
            MediaPlayer.Resume();
            Thread.Sleep(200);
            MediaPlayer.SetVolume(60);
            MediaPlayer.SetCurrentPosition(5);
            Console.WriteLine("volume {0}, position {1}, duration {2}", MediaPlayer.GetVolume(), MediaPlayer.GetCurrentPosition(), MediaPlayer.GetDuration());
            MediaPlayer.Stop();
            Thread.Sleep(200);
            Console.WriteLine("update ticks: {0}", ticks);

            Console.WriteLine("== Typed text against the article");
            Merger merger = new Merger(originTxt, typed);
            Console.WriteLine(merger.merge());
            Console.WriteLine("{0} words in the article, {1} typed", merger.WordsInOriginalFile, merger.WordsInModifiedFile);

            string word = typed.Split(' ')[0];
            Console.WriteLine("== Word list: {0}", word);
            IntPtr headWord = Marshal.StringToHGlobalAnsi(word);
            IntPtr empty = Marshal.StringToHGlobalAnsi("");
            Console.WriteLine("in list: {0}", NWLHelper.IsInNWL(headWord));
            Console.WriteLine("added: {0}", NWLHelper.InsertNWLPhrase(headWord, empty, empty));
            Console.WriteLine("in list: {0}", NWLHelper.IsInNWL(headWord));
            Console.WriteLine("deleted: {0}", NWLHelper.DeletePhraseInNWL(headWord));
            Marshal.FreeHGlobal(headWord);
            Marshal.FreeHGlobal(empty);

            Console.WriteLine("== Notebook sync");
            foreach (string file in Directory.GetFiles(Path.Combine("stubs", "data", "local")))
            {
                SqlCeHelper.UpdateNotebookUnitOrNewWordList_Item(ObjectSerializer<NotebookData.NotebookUnit>.FromXml(File.ReadAllText(file)));
            }
            UserInfo user = new UserInfo { CID = "example-user", RefreshToken = "example-refresh-token" };
            SqlCeHelper.InsertUserInfo_Item(user);
            NWLSyncProxy proxy = NWLSyncProxy.GetInstance();
            proxy.StartSync(user);
            Console.WriteLine("status {0}, result {1}", proxy.GetSyncStatus(), (NWLSyncResult)proxy.GetSyncResult());
            foreach (NotebookData.NotebookUnit notebook in SqlCeHelper.GetNotebookUnitsFromDB())
            {
                Console.WriteLine("{0} {1}:", notebook.GUID, notebook.DisplayName);
                foreach (NotebookData.WordUnit unit in notebook.Words)
                {
                    Console.WriteLine("  {0} ({1}) changed {2:u}", unit.HeadWord, unit.Note, unit.LastModifiedTime);
                }
            }
        }
    }
}
