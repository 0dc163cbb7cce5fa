/*
 * Loads the album list, and each album's item list, from a remote XML store on first request and
 * keeps them in one static cache keyed by album id. Each entry gets a local file path under the
 * per-user Albums folder, and entries whose path would resolve outside that folder are dropped.
 * GetAlbumImage and GetAlbumItems look the album up by id, so GetAlbums must have loaded it first.
 * Callers receive the cached dictionaries themselves, not copies.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FMRadio.Core
{
    public class AlbumItem
    {
        /// <summary>
        /// 栏目ID
        /// </summary>
        public string albumId;
        /// <summary>
        /// 栏目条目ID
        /// </summary>
        public string itemId;
        /// <summary>
        /// 栏目条目标题
        /// </summary>
        public string title;
        /// <summary>
        /// 栏目条目关键词
        /// </summary>
        public string keyword;
        /// <summary>
        /// 音频文件下载URL
        /// </summary>
        public string audioUrl;
        /// <summary>
        /// 音频文件存储路径
        /// </summary>
        public string audioPath;
        /// <summary>
        /// 来源文本
        /// </summary>
        public string originTxt;
    }

    public class Album
    {
        /// <summary>
        /// 栏目ID
        /// </summary>
        public string id;
        /// <summary>
        /// 栏目标题
        /// </summary>
        public string title;
        /// <summary>
        /// 栏目图标URL
        /// </summary>
        public string imageUrl;
        /// <summary>
        /// 栏目图标本地存储路径
        /// </summary>
        public string imagePath;
        /// <summary>
        /// 栏目条目集合
        /// </summary>
        public Dictionary<string, AlbumItem> albumItems;
    }

    public class AlbumManager
    {
        /// <summary>
        /// Format string for every remote fetch: {0} takes a path relative to the store, such as
        /// "Albums/Albums.xml". The AlbumStorageUrl app setting overrides the built-in default.
        /// </summary>
        private static readonly string SkydriveUrl = System.Configuration.ConfigurationManager.AppSettings["AlbumStorageUrl"] ?? @"https://storage.example/items/FenmeBex/FMRadio/{0}?download";

        // 栏目缓存
        private static Dictionary<string, Album> _albums = new Dictionary<string, Album>();

        /// <summary>
        /// Returns through ref, so a failed fetch or an unparsable reply leaves the caller's
        /// dictionary as it was. The cache counts as loaded only when it holds at least one album,
        /// so a list that loads empty is fetched again on the next call.
        /// </summary>
        public static void GetAlbums(ref Dictionary<string, Album> albums)
        {
            lock (_albums)
            {
                if (_albums.Count > 0)
                {
                    albums = _albums;
                    return;
                }

                string result = HttpUtil.HttpGet(String.Format(SkydriveUrl, @"Albums/Albums.xml"), "utf-8");
                if (result == null || result == "")
                {
                    return;
                }

                AlbumInfoArray array = ObjectSerializer<AlbumInfoArray>.FromXml(result, null);
                if (array == null)
                {
                    return;
                }

                foreach (AlbumInfo info in array.ArrayOfAlbumInfo)
                {
                    Album album = new Album();
                    album.id = info.ID;
                    album.title = info.Title;
                    album.imageUrl = info.ImageUrl;
                    // Example: id 7 gives
                    // <AppData>\FenmeBex\FMRadio\Albums\Album_7\AlbumImage.png, which is where the
                    // image download writes.
                    album.imagePath = IOUtility.AppDataDir + @"\FMRadio\Albums\Album_" + album.id + "\\AlbumImage.png";
                    if (!IsInsideAlbumsDir(album.imagePath))
                    {
                        continue;
                    }
                    album.albumItems = new Dictionary<string, AlbumItem>();

                    // Add throws on a repeated id, so album ids in the list must be distinct.
                    _albums.Add(album.id, album);
                }

                albums = _albums;
            }
        }

        /// <summary>
        /// Returns the local image path if the file exists. Otherwise it starts a background
        /// download of the image to imagePath and returns the remote URL for use meanwhile. With no
        /// URL it returns the bundled default image. The download writes a .tmp file and only then
        /// moves it to imagePath, so File.Exists sees only a finished image.
        /// </summary>
        public static string GetAlbumImage(string albumId)
        {
            if (File.Exists(_albums[albumId].imagePath))
            {
                return _albums[albumId].imagePath;
            }
            else if (_albums[albumId].imageUrl != "")
            {
                HttpUtil.AsyncHttpDownload(_albums[albumId].imageUrl, _albums[albumId].imagePath);
                return _albums[albumId].imageUrl;
            }
            else
            {
                return "img/item_default.png";
            }
        }

        /// <summary>
        /// Same caching rule as GetAlbums, applied per album: items are fetched only while the
        /// album's item dictionary is empty, and the ref argument is untouched on a failed fetch or
        /// parse.
        /// </summary>
        public static void GetAlbumItems(string albumId, ref Dictionary<string, AlbumItem> albumItems)
        {
            lock (_albums)
            {
                if (_albums.ContainsKey(albumId) && _albums[albumId].albumItems.Count > 0)
                {
                    albumItems = _albums[albumId].albumItems;
                    return;
                }

                string result = HttpUtil.HttpGet(String.Format(SkydriveUrl, @"Albums/Album_" + albumId + @"/AlbumItems.xml"), "utf-8");
                if (result == null || result == "")
                {
                    return;
                }
                AlbumItemInfoArray array = ObjectSerializer<AlbumItemInfoArray>.FromXml(result, null);
                if (array == null)
                {
                    return;
                }

                foreach (AlbumItemInfo info in array.ArrayOfAlbumItemInfo)
                {
                    AlbumItem albumItem = new AlbumItem();
                    albumItem.albumId = info.AlbumID;
                    albumItem.itemId = info.ItemID;
                    albumItem.title = info.Title;
                    albumItem.keyword = info.Keyword;
                    albumItem.audioUrl = info.AudioUrl;
                    // The path uses the album id read from the item XML, not the albumId argument,
                    // e.g. Album_7\AlbumItem_3\AlbumItemAudio.mp3 under the Albums folder.
                    albumItem.audioPath = IOUtility.AppDataDir + @"\FMRadio\Albums\Album_" + albumItem.albumId + @"\AlbumItem_" + albumItem.itemId + @"\AlbumItemAudio.mp3";
                    if (!IsInsideAlbumsDir(albumItem.audioPath))
                    {
                        continue;
                    }
                    albumItem.originTxt = info.OriginTxt;

                    _albums[albumId].albumItems.Add(albumItem.itemId, albumItem);

                    // 将栏目条目另外存到总栏目条目缓存中加快查询速度
                    ItemManager.AddItem(albumItem);
                }

                albumItems = _albums[albumId].albumItems;
            }
        }

        /// <summary>
        /// True when path, after resolving ".." segments, lies under the Albums folder. The base
        /// keeps its trailing separator, so a sibling such as Albums2 fails the prefix test. Any
        /// exception from GetFullPath, such as one for invalid characters, gives false.
        /// </summary>
        private static bool IsInsideAlbumsDir(string path)
        {
            try
            {
                string baseDir = Path.GetFullPath(IOUtility.AppDataDir + @"\FMRadio\Albums\");
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
