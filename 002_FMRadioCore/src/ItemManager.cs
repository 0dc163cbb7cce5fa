/*
 * Keeps one process-wide registry of playable items keyed by item id, so audio, text and image can
 * be looked up by id alone. Radio and album items become ItemInfo records that note their parent's
 * type and id. The first item with a given id wins and later ones are dropped. Unknown ids yield
 * empty strings, and SaveItems writes the whole registry to Items.xml.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace FMRadio.Core
{
    public class ItemManager
    {
        /// <summary>
        /// Overwrites Items.xml with every registered item as UTF-16 text with no XML declaration,
        /// creating the FMRadio folder first if it is absent.
        /// </summary>
        public static void SaveItems()
        {
            List<ItemInfo> itemList = new List<ItemInfo>();
            itemList.AddRange(_items.Values);
            string xml = ObjectSerializer<List<ItemInfo>>.ToXml(itemList);
            string path = IOUtility.AppDataDir + "\\FMRadio\\Items.xml";
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                Directory.CreateDirectory(Path.GetDirectoryName(path));

            StreamWriter sw = new StreamWriter(path, false, Encoding.Unicode);
            sw.Write(xml);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Uses only the dictionary's values; each item is stored under its own itemId, not under
        /// the key it had in items.
        /// </summary>
        public static void InitItems(Dictionary<string, ItemInfo> items)
        {
            foreach (KeyValuePair<string, ItemInfo> p in items)
            {
                AddItem(p.Value);
            }
        }

        public static void AddItem(ItemInfo item)
        {
            if (_items.ContainsKey(item.itemId))
                return;

            _items.Add(item.itemId, item);
        }

        /// <summary>
        /// Example: a RadioItem with radioId "4" becomes an ItemInfo with parentType "radio" and
        /// parentId "4", which GetItemImage later resolves through RadioManager.
        /// </summary>
        public static void AddItem(RadioItem item)
        {
            if (_items.ContainsKey(item.itemId))
                return;

            ItemInfo itemInfo = new ItemInfo();
            itemInfo.parentType = "radio";
            itemInfo.parentId = item.radioId;
            itemInfo.itemId = item.itemId;
            itemInfo.title = item.title;
            itemInfo.audioUrl = item.audioUrl;
            itemInfo.audioPath = item.audioPath;
            itemInfo.originTxt = item.originTxt;

            _items.Add(itemInfo.itemId, itemInfo);
        }

        /// <summary>
        /// Returns the live registry, not a copy, so changes made by the caller affect every later
        /// lookup and save.
        /// </summary>
        public static Dictionary<string, ItemInfo> GetAllItems()
        {
            return _items;
        }

        public static void AddItem(AlbumItem item)
        {
            if (_items.ContainsKey(item.itemId))
                return;

            ItemInfo itemInfo = new ItemInfo();
            itemInfo.parentType = "album";
            itemInfo.parentId = item.albumId;
            itemInfo.itemId = item.itemId;
            itemInfo.title = item.title;
            itemInfo.audioUrl = item.audioUrl;
            itemInfo.audioPath = item.audioPath;
            itemInfo.originTxt = item.originTxt;

            _items.Add(itemInfo.itemId, itemInfo);
        }

        /// <summary>
        /// Routes by parentType: radio ids go to RadioManager, album ids to AlbumManager, and any
        /// other type gets the default image; unknown item ids yield an empty string.
        /// </summary>
        public static string GetItemImage(string itemId)
        {
            if (!_items.ContainsKey(itemId))
                return "";

            if (_items[itemId].parentType == "radio")
            {
                return RadioManager.GetRadioImage(_items[itemId].parentId);
            }
            else if (_items[itemId].parentType == "album")
            {
                return AlbumManager.GetAlbumImage(_items[itemId].parentId);
            }
            else
                return "img/item_default.png";
        }

        public static string GetItemOriginTxt(string itemId)
        {
            if (!_items.ContainsKey(itemId))
                return "";

            return _items[itemId].originTxt;
        }

        public static string GetItemAudioPath(string itemId)
        {
            if (!_items.ContainsKey(itemId))
                return "";

            return _items[itemId].audioPath;
        }


        public static string GetItemAudioUrl(string itemId)
        {
            if (!_items.ContainsKey(itemId))
                return "";

            return _items[itemId].audioUrl;
        }

        private static Dictionary<string, ItemInfo> _items = new Dictionary<string, ItemInfo>();
    }
}
