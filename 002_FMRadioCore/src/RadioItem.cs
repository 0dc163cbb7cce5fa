/*
 * One radio episode built from an Article, then registered with ItemManager as ItemInfo.
 */
namespace FMRadio.Core
{
    public class RadioItem
    {
        public string radioId;
        public string itemId;
        public string title;
        public string keyword;
        public string audioUrl;
        public string audioPath;
        public string originTxt;
    }
}
