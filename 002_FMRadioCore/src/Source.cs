/*
 * One radio source as deserialized; RadioManager turns each into a Radio.
 */
using System.Xml.Serialization;

namespace FMRadio.Core
{
    public class Source
    {
	    public string SourceDesp;
	    public string SourceID;
	    public string SourceImage;
	    public string SourceName;
	    public string SourceUrl;
    }
}
