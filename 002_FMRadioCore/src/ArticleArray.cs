/*
 * Wrapper root that lets XmlSerializer read the feed's ArrayOfArticle list.
 */
using System.Xml.Serialization;

namespace FMRadio.Core
{
    public class ArticleArray
    {
	    public Article[] ArrayOfArticle;
    }
}
