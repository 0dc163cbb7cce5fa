/*
 * One feed article, filled by XmlSerializer from same-named elements; RadioManager copies it into
 * a RadioItem.
 */
using System;
using System.Xml.Serialization;

namespace FMRadio.Core
{
    public class Article
    {
	    public string ArticleID;
	    public string ArticleTitle;
	    public string DownloadUrl;
	    public string IsRecommend;
	    public String OriginalText;
	    public string PlayUrl;
	    public string SearchKeyWord;
	    public string SourceID;
    }
}
