/*
 * Wrapper root that lets XmlSerializer read the feed's ArrayOfSource list.
 */
using System.Xml.Serialization;

namespace FMRadio.Core
{
    public class SourceArray
    {
	    public Source[] ArrayOfSource;
    }
}
