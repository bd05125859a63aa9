/*
 * Converts driver objects to and from XML text with XmlSerializer. It also posts request XML to
 * the fiscal server and returns the reply as an XmlDocument. DeserializeObject needs the Type that
 * matches the text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Galberel.Fiscal.Driver
{
    /// <summary>
    /// Serijalizacija zahtjeva/odgovora u XML i slanje XML-a fiskalnom serveru (HTTP POST).
    /// </summary>
    public static class XmlUpload
    {
        public static string SerializeObject(object objekat, Type tip)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte-order mark, so the returned string begins
                // with the XML declaration and not with an invisible BOM character.
                using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding(false)))
                {
                    new XmlSerializer(tip).Serialize(writer, objekat);
                }
                // By this point the writer has been disposed, which flushes its buffered output
                // into the stream before ToArray reads it.
                return new UTF8Encoding(false).GetString(stream.ToArray());
            }
        }

        public static object DeserializeObject(string xml, Type tip)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return new XmlSerializer(tip).Deserialize(reader);
            }
        }

        /// <summary>
        /// Šalje XML na adresu i vraća odgovor servera, ili null kada server nije dostupan.
        /// </summary>
        public static XmlDocument PostXMLTransaction(string adresa, string xml)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(adresa);
                byte[] body = Encoding.UTF8.GetBytes(xml);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                // GetResponse throws WebException both for a non-success status and for a
                // connection failure, so both end in the null return below. A body that is not
                // well-formed XML throws XmlException from LoadXml, which reaches the caller.
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(reader.ReadToEnd());
                    return doc;
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
