namespace Alnovo.Xml
{
    using System;
    using System.Xml.Serialization;
    using System.Text;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Serializes objects of type T to xml strings and back.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class CXmlSerializer<T> : IDisposable where T : class
    {
        public CXmlSerializer()
        {
            Type t = typeof(T);
            // The XmlSerializer for T is built once here and reused by every ToString and
            // FromString call on this instance.
            _xml_serializer = new XmlSerializer(t);
        }
        /// <summary>
        /// This will serialize the object to a string form with utf-8 encoding
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string ToString(T obj)
        {
            if (obj == null)
            {
                // A null object gives an empty string, which FromString turns back into null.
                return string.Empty;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                _xml_serializer.Serialize(ms, obj);
                // GetBuffer returns the whole backing array, which can be longer than the data.
                // ms.Length limits decoding to the bytes actually written.
                string xml = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                return xml;
            }
        }
        /// <summary>
        /// This will deserialize xml into an onject
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public T FromString(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            byte[] utf8_bytes = Encoding.UTF8.GetBytes(xml);
            using (MemoryStream ms = new MemoryStream(utf8_bytes))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // A DOCTYPE in the input is skipped instead of throwing, and with no resolver
                // nothing outside the string is read.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(ms, settings))
                {
                    T o = (T)_xml_serializer.Deserialize(reader);
                    return o;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            _xml_serializer = null;
        }

        #endregion
        private XmlSerializer _xml_serializer;
    }

}
