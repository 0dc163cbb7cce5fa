/*
 * Exercises ItemManager's static registry of items keyed by itemId. Radio and album items are
 * added, and their image, text, audio path and URL are read back. SaveItems then writes them to
 * Items.xml under the app-data folder as a list of ItemInfo. The second test checks the
 * empty-string answers for an unregistered id and the default image for a parentType of "podcast".
 */
using System.Collections.Generic;
using System.IO;
using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class ItemManagerTests
    {
        [Fact]
        public void RegistersRadioAndAlbumItemsAndSavesThem()
        {
            ItemManager.AddItem(new RadioItem { radioId = "4", itemId = "im-radio", title = "Radio", audioUrl = "http://localhost/r.mp3", audioPath = "r.mp3", originTxt = "radio text" });
            // A second RadioItem with the same itemId does not replace the first: the asserts
            // below still see the first one's text, path and URL.
            ItemManager.AddItem(new RadioItem { radioId = "1", itemId = "im-radio", title = "Later", audioUrl = "later", audioPath = "later", originTxt = "later" });
            ItemManager.AddItem(new AlbumItem { albumId = "im-album", itemId = "im-album-item", title = "Album", audioUrl = "http://localhost/a.mp3", audioPath = "a.mp3", originTxt = "album text" });

            // The image follows the parent radio: radioId "4" gives the VOA picture, as
            // RadioManager.GetRadioImage("4") does in RadioManagerTests.
            Assert.Equal("img/item_voa.png", ItemManager.GetItemImage("im-radio"));
            Assert.Equal("radio text", ItemManager.GetItemOriginTxt("im-radio"));
            Assert.Equal("r.mp3", ItemManager.GetItemAudioPath("im-radio"));
            Assert.Equal("http://localhost/r.mp3", ItemManager.GetItemAudioUrl("im-radio"));
            Assert.Equal("album text", ItemManager.GetItemOriginTxt("im-album-item"));
            Assert.Equal("a.mp3", ItemManager.GetItemAudioPath("im-album-item"));
            Assert.Equal("http://localhost/a.mp3", ItemManager.GetItemAudioUrl("im-album-item"));

            ItemManager.SaveItems();
            // SaveItems writes AppDataDir\FMRadio\Items.xml, and reading it back through
            // ObjectSerializer checks the stored form rather than only the in-memory registry.
            string xml = File.ReadAllText(Path.Combine(IOUtility.AppDataDir, "FMRadio", "Items.xml"));
            List<ItemInfo> saved = ObjectSerializer<List<ItemInfo>>.FromXml(xml);
            ItemInfo radio = saved.Find(i => i.itemId == "im-radio");
            // A RadioItem is saved with parentType "radio" and its radioId as parentId, and an
            // AlbumItem is saved with parentType "album".
            Assert.Equal("radio", radio.parentType);
            Assert.Equal("4", radio.parentId);
            Assert.Equal("album", saved.Find(i => i.itemId == "im-album-item").parentType);
        }

        [Fact]
        public void AnswersEmptyForAnUnknownIdAndTheDefaultImageForAnotherType()
        {
            // An id that was never registered makes every getter answer "" rather than null.
            Assert.Equal("", ItemManager.GetItemImage("im-unknown"));
            Assert.Equal("", ItemManager.GetItemOriginTxt("im-unknown"));
            Assert.Equal("", ItemManager.GetItemAudioPath("im-unknown"));
            Assert.Equal("", ItemManager.GetItemAudioUrl("im-unknown"));

            ItemManager.AddItem(new ItemInfo { parentType = "podcast", parentId = "p", itemId = "im-other" });
            Assert.Equal("img/item_default.png", ItemManager.GetItemImage("im-other"));
        }
    }
}
