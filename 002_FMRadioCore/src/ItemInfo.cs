namespace FMRadio.Core
{
    /// <summary>
    /// Item record keyed by a parent category type and ID instead of an album. It carries the same
    /// title, audio and source fields as AlbumItem.
    /// </summary>
    public class ItemInfo
    {
        /// <summary>
        /// 电台父分类类型
        /// </summary>
        public string parentType;
        /// <summary>
        /// 电台父分类ID
        /// </summary>
        public string parentId;
        /// <summary>
        /// 栏目条目ID
        /// </summary>
        public string itemId;
        /// <summary>
        /// 栏目条目标题
        /// </summary>
        public string title;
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
}
