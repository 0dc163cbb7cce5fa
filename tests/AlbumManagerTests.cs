using System.Collections.Generic;
using System.IO;
using System.Threading;
using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class AlbumManagerTests
    {
        private readonly Dictionary<string, Album> _albums;

        public AlbumManagerTests()
        {
            TestServer.Start();
            string albums = Path.Combine(TestServer.DataDir, "albums", "Albums");
            File.WriteAllText(Path.Combine(albums, "Albums.xml"), ObjectSerializer<AlbumInfoArray>.ToXml(new AlbumInfoArray
            {
                ArrayOfAlbumInfo = new[]
                {
                    new AlbumInfo { ID = "1", Title = "Travel English", ImageUrl = "http://localhost:8642/albums/Albums/Album_1/AlbumImage.png?download" },
                    new AlbumInfo { ID = "2", Title = "No image", ImageUrl = "" },
                    new AlbumInfo { ID = @"x\..\..\Escaped", Title = "Outside", ImageUrl = "" }
                }
            }));
            Directory.CreateDirectory(Path.Combine(albums, "Album_2"));
            File.WriteAllText(Path.Combine(albums, "Album_2", "AlbumItems.xml"), ObjectSerializer<AlbumItemInfoArray>.ToXml(new AlbumItemInfoArray
            {
                ArrayOfAlbumItemInfo = new[]
                {
                    new AlbumItemInfo { AlbumID = "2", ItemID = "2-1", Title = "Kept", OriginTxt = "kept text" },
                    new AlbumItemInfo { AlbumID = "2", ItemID = @"x\..\..\..\Escaped", Title = "Outside" }
                }
            }));
            AlbumManager.GetAlbums(ref _albums);
        }

        [Fact]
        public void ListsTheAlbumsAndDownloadsTheirImages()
        {
            Assert.Equal(new[] { "1", "2" }, _albums.Keys);
            Assert.Equal("Travel English", _albums["1"].title);
            File.Delete(_albums["1"].imagePath);

            Assert.Equal(_albums["1"].imageUrl, AlbumManager.GetAlbumImage("1"));
            Assert.True(SpinWait.SpinUntil(() => File.Exists(_albums["1"].imagePath), 5000));
            Assert.Equal(_albums["1"].imagePath, AlbumManager.GetAlbumImage("1"));
            Assert.Equal("img/item_default.png", AlbumManager.GetAlbumImage("2"));
        }

        [Fact]
        public void FetchesAnAlbumsItemsAndRegistersThem()
        {
            Dictionary<string, AlbumItem> items = null;
            AlbumManager.GetAlbumItems("1", ref items);
            Assert.Equal(new[] { "1-1", "1-2" }, items.Keys);
            Assert.Equal("At the Hotel", items["1-2"].title);
            Assert.Equal("hotel", items["1-2"].keyword);
            Assert.Equal(IOUtility.AppDataDir + @"\FMRadio\Albums\Album_1\AlbumItem_1-2\AlbumItemAudio.mp3", items["1-2"].audioPath);
            Assert.Equal("I would like a quiet room for two nights.", ItemManager.GetItemOriginTxt("1-2"));

            AlbumManager.GetAlbumItems("2", ref items);
            Assert.Equal(new[] { "2-1" }, items.Keys);
            Assert.Equal("img/item_default.png", ItemManager.GetItemImage("2-1"));
        }
    }
}
