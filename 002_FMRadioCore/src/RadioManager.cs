/*
 * Fetches the radio list and each radio's episodes from a web service and caches them in one
 * static dictionary, locking on it during each load. Both loaders reshape the XML text with two
 * regular expressions before XmlSerializer reads it. They then copy the records into Radio and
 * RadioItem objects with paths under the app data folder. GetRadios must fill the cache before
 * GetRadioItems runs, and every episode loaded is also registered with ItemManager.
 */
using System;
using System.Collections.Generic;

namespace FMRadio.Core
{
    public class Radio
    {
        public string id;
        public string title;
        public string imageUrl;
        public string imagePath;
        public Dictionary<string, RadioItem> radioItems;
    }

    public class RadioManager
    {
        public static void GetRadios(ref Dictionary<string, Radio> radios)
        {
            lock (_radios)
            {
                // Any cached radio means the whole list is cached; the caller receives the shared
                // dictionary, not a copy.
                if (_radios.Count > 0)
                {
                    radios = _radios;
                    return;
                }

                string s = HttpUtil.HttpGet(RADIO_SOURCE_URL,"utf-8");
                // Empty text leaves both the cache and the caller's radios untouched, so the next
                // call tries again.
                if (s == "")
                    return;

                // Turns every self-closing tag into an empty pair and drops its attributes: <Foo
                // a="1"/> becomes <Foo></Foo>.
                string patt = @"<([a-zA-Z]+)\s*[^><]*/>";
                string repl = "<$1></$1>";
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(patt, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string s1 = reg.Replace(s, repl);

                // Strips attributes, namespace declarations included, from every opening tag, so
                // <ArrayOfSource xmlns="x"> becomes <ArrayOfSource> and matches a serializer built
                // with no namespace. Closing tags start with / and are left alone.
                string patt1 = @"<([a-zA-Z]+)\s*[^><]*>";
                string repl1 = "<$1>";
                System.Text.RegularExpressions.Regex reg1 = new System.Text.RegularExpressions.Regex(patt1, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string s2 = reg1.Replace(s1, repl1);

                // Wrapping makes the response's root a child of SourceArray, so a root named
                // ArrayOfSource fills that field with its Source children.
                SourceArray array = ObjectSerializer<SourceArray>.FromXml("<SourceArray>" + s2 + "</SourceArray>");
                if (array == null || array.ArrayOfSource==null)
                    return;

                foreach (Source source in array.ArrayOfSource)
                {
                    Radio radio = new Radio();
                    radio.id = source.SourceID;
                    radio.title = source.SourceName;
                    radio.imageUrl = source.SourceImage;
                    radio.imagePath = IOUtility.AppDataDir + "\\FMRadio\\Radios\\Radio_" + radio.id + "\\RadioImage.png";
                    radio.radioItems = new Dictionary<string, RadioItem>();
                    _radios.Add(radio.id, radio);
                }

                // Added after the sources under the fixed id hotarticle, which GetRadioItems and
                // GetRadioImage treat specially.
                Radio hotRadio = new Radio();
                hotRadio.id = "hotarticle";
                hotRadio.title = "热门推荐";
                hotRadio.imageUrl = "";
                hotRadio.imagePath = IOUtility.AppDataDir + "\\FMRadio\\Radios\\Radio_" + hotRadio.id + "\\RadioImage.png";
                hotRadio.radioItems = new Dictionary<string, RadioItem>();
                _radios.Add(hotRadio.id, hotRadio);

                radios = _radios;
            }
        }

        /// <summary>
        /// Ignores the downloaded image and maps the id to a bundled picture: 4 and hotarticle each
        /// get their own, 1 and 2 share one, and any other id gets the default.
        /// </summary>
        public static string GetRadioImage(string radioId)
        {
            string defaultImageUrl = "";
            switch (radioId)
            {
                case "4":
                    defaultImageUrl = "img/item_voa.png";
                    break;
                case "2":
                    defaultImageUrl = "img/item_cri.png";
                    break;
                case "1":
                    defaultImageUrl = "img/item_cri.png";
                    break;
                case "hotarticle":
                    defaultImageUrl = "img/item_hot.png";
                    break;
                default:
                    defaultImageUrl = "img/item_default.png";
                    break;
            }           
            return defaultImageUrl;
        }

        public static void GetRadioItems(string radioId, ref Dictionary<string, RadioItem> radioItems)
        {
            lock(_radios)
            {
                // A radio with no items yet, including one whose last fetch came back empty, is
                // fetched again.
                if (_radios.ContainsKey(radioId) && _radios[radioId].radioItems.Count > 0)
                {
                    radioItems = _radios[radioId].radioItems;
                    return;
                }
                
                // Example: radioId 2 gives the article URL with sourceid=2, while hotarticle uses
                // the separate hot-article URL.
                string url = (radioId=="hotarticle")?RADIO_HOTARTICLE_URL: string.Format(RADIO_ARTICLE_URL,radioId);
                string s = HttpUtil.HttpGet(url, "utf-8");
                if (s == "")
                    return;

                string patt = @"<([a-zA-Z]+)\s*[^><]*/>";
                string repl = "<$1></$1>";
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(patt, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string s1 = reg.Replace(s, repl);

                string patt1 = @"<([a-zA-Z]+)\s*[^><]*>";
                string repl1 = "<$1>";
                System.Text.RegularExpressions.Regex reg1 = new System.Text.RegularExpressions.Regex(patt1, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string s2 = reg1.Replace(s1, repl1);

                ArticleArray array = ObjectSerializer<ArticleArray>.FromXml("<ArticleArray>" + s2 + "</ArticleArray>");
                if (array == null || array.ArrayOfArticle == null)
                    return;

                foreach (Article article in array.ArrayOfArticle)
                {
                    RadioItem item = new RadioItem();
                    item.radioId = article.SourceID;
                    item.itemId = article.ArticleID;
                    item.title = article.ArticleTitle;
                    item.keyword = article.SearchKeyWord;
                    item.audioUrl = article.PlayUrl;
                    // The path uses the article's own SourceID, so hot items land in their
                    // source's folder: SourceID 4 and ArticleID 123 give
                    // ...\Radios\Radio_4\RadioItem_123\RadioItemAudio.mp3.
                    item.audioPath = IOUtility.AppDataDir + "\\FMRadio\\Radios\\Radio_" + item.radioId + "\\RadioItem_" + item.itemId + "\\RadioItemAudio.mp3";
                    item.originTxt = article.OriginalText;
                    // Items are stored under the requested radioId, which must already be in
                    // _radios from GetRadios, or the indexer throws KeyNotFoundException. A
                    // repeated ArticleID makes Add throw.
                    _radios[radioId].radioItems.Add(item.itemId, item);
                    ItemManager.AddItem(item);
                }

                radioItems = _radios[radioId].radioItems;
            }
        }

        // The radio service's root, read once from appSettings; it must stay above the three URLs
        // that are built from it.
        private static readonly string RADIO_SERVICE_URL = System.Configuration.ConfigurationManager.AppSettings["RadioServiceUrl"] ?? "http://info.dict.bing.com.cn/appinterface/BingRadio.svc/";
        private static readonly string RADIO_SOURCE_URL = RADIO_SERVICE_URL + "getsource";
        /// <summary>
        /// {0} is filled with the radio id by string.Format in GetRadioItems.
        /// </summary>
        private static readonly string RADIO_ARTICLE_URL = RADIO_SERVICE_URL + "getarticle?sourceid={0}";
        private static readonly string RADIO_HOTARTICLE_URL = RADIO_SERVICE_URL + "gethotarticle";

        /// <summary>
        /// Keyed by radio id, and also the lock object shared by both loaders.
        /// </summary>
        private static Dictionary<string, Radio> _radios = new Dictionary<string, Radio>();
    }
}
