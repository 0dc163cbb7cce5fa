/*
 * Plain data shapes that ObjectSerializer fills from the album list XML and from each album's item
 * XML. AlbumManager copies these entries into its own Album and AlbumItem objects and adds local
 * file paths.
 */
namespace FMRadio.Core
{
    public class AlbumItemInfo
    {
        // 栏目ID
        public string AlbumID;

        // 栏目条目ID
        public string ItemID;

        // 栏目条目标题
        public string Title;

        // 栏目条目关键词
        public string Keyword;

        // 音频文件下载URL
        public string AudioUrl;

        // 来源文本
        public string OriginTxt;
    }

    public class AlbumItemInfoArray
    {
        public AlbumItemInfo[] ArrayOfAlbumItemInfo;
    }

    public class AlbumInfo
    {
        public string ID;
        public string Title;
        public string ImageUrl;
    }

    public class AlbumInfoArray
    {
        public AlbumInfo[] ArrayOfAlbumInfo;
    }

}
