// Stand-in for Microsoft.Internal.JSON's JsonReader; the parsing is handed on to
// JavaScriptSerializer, which gives objects as Dictionary<string, object> and arrays as object[].
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace Microsoft.Internal.JSON
{
    public class JsonReader
    {
        private readonly TextReader _reader;

        public JsonReader(TextReader reader)
        {
            _reader = reader;
        }

        public Dictionary<string, object> ReadObjectAsDictionary()
        {
            return new JavaScriptSerializer().DeserializeObject(_reader.ReadToEnd()) as Dictionary<string, object>;
        }

        public void Close()
        {
            _reader.Close();
        }
    }
}
