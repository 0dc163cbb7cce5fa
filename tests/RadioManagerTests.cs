/*
 * Checks RadioManager against the sample radio feed served by the test server: the channel list,
 * each channel's articles, and the image each channel maps to. Articles fetched through
 * GetRadioItems are also registered in ItemManager, so their text and audio path can be looked up
 * by item id.
 */
using System.Collections.Generic;
using System.IO;
using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class RadioManagerTests
    {
        public RadioManagerTests()
        {
            TestServer.Start();
        }

        [Fact]
        public void FetchesTheChannelsAndTheirArticles()
        {
            string sources = Path.Combine(TestServer.DataDir, "radio", "sources.xml");
            string sourcesXml = File.ReadAllText(sources);
            // An empty sources.xml in the server's data copy leaves the caller's dictionary as it
            // was: the same object, still empty.
            File.WriteAllText(sources, "");
            Dictionary<string, Radio> untouched = new Dictionary<string, Radio>();
            Dictionary<string, Radio> radios = untouched;
            RadioManager.GetRadios(ref radios);
            Assert.Same(untouched, radios);
            Assert.Empty(radios);

            File.WriteAllText(sources, sourcesXml);
            RadioManager.GetRadios(ref radios);
            // Channels are keyed by id, with "hotarticle" listed alongside the numbered ones.
            Assert.Equal(new[] { "1", "4", "hotarticle" }, radios.Keys);
            Assert.Equal("Science Talk", radios["4"].title);
            // Channel images are stored under the app-data FMRadio\Radios\Radio_<id> folder.
            Assert.EndsWith(@"\FMRadio\Radios\Radio_4\RadioImage.png", radios["4"].imagePath);

            // items starts as null, and GetRadioItems assigns a filled dictionary through ref.
            Dictionary<string, RadioItem> items = null;
            RadioManager.GetRadioItems("1", ref items);
            Assert.Equal(new[] { "101", "102" }, items.Keys);
            RadioItem item = items["102"];
            Assert.Equal("1", item.radioId);
            Assert.Equal("A New Bridge Opens", item.title);
            Assert.Equal("bridge", item.keyword);
            // The audio URL points at the test server's port 8642 under albums/Radio, with the
            // item id as the file name and a download query.
            Assert.Equal("http://localhost:8642/albums/Radio/102.mp3?download", item.audioUrl);
            Assert.Equal(IOUtility.AppDataDir + @"\FMRadio\Radios\Radio_1\RadioItem_102\RadioItemAudio.mp3", item.audioPath);
            Assert.StartsWith("The city opened a new bridge", item.originTxt);
            // GetRadioItems also registers each item it fetches with ItemManager.
            Assert.Equal(item.originTxt, ItemManager.GetItemOriginTxt("102"));
            Assert.Equal(item.audioPath, ItemManager.GetItemAudioPath("102"));

            Dictionary<string, RadioItem> hot = null;
            // The hotarticle list holds items from other channels, and each keeps the radioId of
            // its own channel, here "1".
            RadioManager.GetRadioItems("hotarticle", ref hot);
            Assert.Equal(new[] { "101" }, hot.Keys);
            Assert.Equal("1", hot["101"].radioId);

            Assert.Equal("img/item_voa.png", RadioManager.GetRadioImage("4"));
            Assert.Equal("img/item_cri.png", RadioManager.GetRadioImage("1"));
            Assert.Equal("img/item_hot.png", RadioManager.GetRadioImage("hotarticle"));
            // An id with no known image, such as "9", gets the default picture.
            Assert.Equal("img/item_default.png", RadioManager.GetRadioImage("9"));
        }
    }
}
