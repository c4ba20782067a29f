/*
 * Edits a .NET-style XML configuration file directly through XmlDocument. Load copies the add
 * entries of the first appSettings and connectionStrings sections into an in-memory dictionary and
 * a list, with keys and names lowercased. Callers change those collections, and Save writes every
 * entry back into the document before saving: it updates a matching add element or appends a new
 * one, creating the section and the configuration root when they are absent. Save only sets
 * elements and never deletes them, so entries removed from the collections stay in the file.
 * SetPagesTheme is the exception: it edits the document directly.
 */
using System;

using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Alnovo.Common
{
    public class CConfigXml : IDisposable
    {
        /// <summary>
        /// Holds one connectionStrings entry; ChangeDataSource and GetDataSource work on the text
        /// of its connection string, split at semicolons.
        /// </summary>
        public class ConnectionStringItem
        {
            private string _name;
            private string _connectionString;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public string ConnectionString
            {
                get { return _connectionString; }
                set { _connectionString = value; }
            }

            private string _provider_name;
            public string ProviderName
            {
                get { return _provider_name; }
                set { _provider_name = value; }
            }



            /// <summary>
            /// Replaces every segment whose lowercase text contains "data source" and rejoins the
            /// segments with semicolons. Example: "Data Source=a;Initial Catalog=b" with "srv"
            /// becomes "Data Source=srv;Initial Catalog=b". A trailing empty segment survives the
            /// rejoin, so a closing ; is kept.
            /// </summary>
            public void ChangeDataSource(string new_data_source)
            {
                string[] names = System.Text.RegularExpressions.Regex.Split(ConnectionString, ";");
                string s2 = string.Empty;
                for (int ij = 0; ij < names.Length; ij++)
                {
                    if (names[ij].ToLower().IndexOf("data source") >= 0)
                    {
                        names[ij] = "Data Source=" + new_data_source;
                    }
                    if (s2.Length > 0)
                    {
                        s2 += ";";
                    }
                    s2 += names[ij];
                }
                ConnectionString = s2;
            }

            /// <summary>
            /// Returns the text between the first and second = of the matching segment, untrimmed;
            /// the last match wins, and an empty string is returned when no segment matches.
            /// Example: "Data Source=srv;User ID=u" gives "srv".
            /// </summary>
            public string GetDataSource()
            {
                string[] names = System.Text.RegularExpressions.Regex.Split(ConnectionString, ";");
                string s = string.Empty;
                for (int ij = 0; ij < names.Length; ij++)
                {

                    if (names[ij].ToLower().IndexOf("data source") >= 0)
                    {
                        string[] names2 = System.Text.RegularExpressions.Regex.Split(names[ij], "=");
                        if (names2.Length > 1)
                        {
                            s = names2[1];
                        }
                    }
                }
                return s;
            }
        }

        public const string SECTION_APP_SETTINGS = "appSettings";
        public const string SECTION_CONNNECTION_STRINGS = "connectionStrings";

        public const string SECTION_SYSTEM_WEB = "system.web";
        public const string SECTION_SYSTEM_WEB_PAGES = "Pages";
        public const string SECTION_SYSTEM_WEB_PAGES_THEME = "theme";

        #region FIELDS ========================================================================================================
        /// <summary>
        /// _doc stays null until Load and again after Close; Save throws while it is null.
        /// </summary>
        protected XmlDocument _doc = null;
        protected string _file_name = string.Empty;
        /// <summary>
        /// Keys are stored lowercased, so lookups through the CAppSettings indexer do not depend on
        /// case.
        /// </summary>
        protected CAppSettings _app_settings = new CAppSettings();
        protected List<ConnectionStringItem> _connection_strings = new List<ConnectionStringItem>();
        #endregion


        #region PUBLIC METHODS ================================================================================================
        /// <summary>
        /// An empty file name throws here; a name of a file that does not exist yields an empty
        /// document and empty collections.
        /// </summary>
        public CConfigXml(string file_name)
        {
            Load(file_name);
        }

        protected void Load(string file_name)
        {
            if (CFuncs.IsEmpty(file_name))
            {
                throw new Exception("File name cannot be blank.");
            }

            // Close clears both collections first; otherwise a reload would Add the same keys
            // again and the dictionary would throw.
            Close();

            _file_name = file_name;

            // Init the config document
            _doc = new XmlDocument();

            // Open the specific file
            if (CFuncs.IsFileExists(file_name))
            {
                // The collections are filled only when the file exists, so a new file starts with
                // no settings.
                _doc.Load(file_name);
                DoLoadAppSettings();
                DoLoadConnectStrings();
            }
        }

        public void Close()
        {
            _doc = null;
            _file_name = string.Empty;
            _app_settings.Clear();
            _connection_strings.Clear();
        }

        public string FileName
        {
            get
            {
                return _file_name;
            }
            set {
                _file_name = value; //do not reload the xml file if just change the file name.
            }
        }

        /// <summary>
        /// Saves to the name given at load time or set through FileName.
        /// </summary>
        public void Save()
        {
            if (String.IsNullOrEmpty(_file_name))
            {
                throw new Exception("Please specify the file name.");
            }
            Save(_file_name);
        }

        /// <summary>
        /// App settings are written before connection strings, then the whole document is saved to
        /// the given path, which may differ from the loaded file.
        /// </summary>
        public void Save(string file_name)
        {
            // Sanity checks
            if (_doc == null)
            {
                throw new Exception("The config file has not been loaded into the memory.");
            }

            if (CFuncs.IsEmpty(file_name))
            {
                throw new Exception("The config file name cannot be blank.");
            }
            // Set All AppSettings
            Dictionary<string, string>.Enumerator enumerator = _app_settings.GetEnumerator();
            while (enumerator.MoveNext())
            {
                DoSaveAppSettings(enumerator.Current.Key, enumerator.Current.Value);
            }

            // Set All Connect Strings
            for (int i = 0; i < _connection_strings.Count; ++i)
            {
                DoSaveConnectString(
                    _connection_strings[i].Name,
                    _connection_strings[i].ConnectionString,
                    _connection_strings[i].ProviderName);
            }

            // Save the file
            _doc.Save(file_name);
        }

        /// <summary>
        /// The write goes through the CAppSettings indexer, so the key is lowercased and then added
        /// or replaced.
        /// </summary>
        protected void SetAppSetting(string key, string value)
        {
            _app_settings[key] = value;
        }

        /// <summary>
        /// GetElementsByTagName searches the whole document, so the first appSettings element
        /// anywhere is used. The flag stays true when no section exists, and then a new section is
        /// appended under the configuration root.
        /// </summary>
        protected void DoSaveAppSettings(string key, string value)
        {
            //get the appSettings section. if not found, create it.
            //<appSettings> is the root.
            //<add key="..." value="" /> is a subset of root.
            //those are the ones we want. this to be iterated and search either there is a key existed.
            //then save it into the XML Document Object Model
            XmlNodeList myNodes = _doc.GetElementsByTagName(SECTION_APP_SETTINGS);
            bool bFound_app_setting = true;

            if (myNodes != null && myNodes.Count > 0)
            {
                myNodes = myNodes.Item(0).ChildNodes;
                bFound_app_setting = false;
            }

            if (bFound_app_setting)
            {
                // Start from scratch
                myNodes = _doc.GetElementsByTagName("configuration");
                XmlNode app_settings_node;
                if (myNodes == null || myNodes.Count == 0)
                {
                    // In an empty document the configuration root is created and becomes the
                    // document element.
                    app_settings_node = _doc.CreateElement("configuration");
                    _doc.AppendChild(app_settings_node);
                }
                else
                {
                    app_settings_node = myNodes.Item(0);
                }

                XmlNode sub_node = _doc.CreateElement(SECTION_APP_SETTINGS);
                app_settings_node.AppendChild(sub_node);
                myNodes = sub_node.ChildNodes;
            }

            DoSetAppSetting(myNodes, key, value);
        }

        /// <summary>
        /// The key is lowercased before matching. Only element children are checked, so comments
        /// and whitespace are skipped. The first element whose key attribute matches has its value
        /// set and the search stops; when none matches, a new add element with lowercase key and
        /// value attributes is appended to the first appSettings section.
        /// </summary>
        protected void DoSetAppSetting(XmlNodeList nl, string key, string value)
        {
            bool bReq_insert_new_app_setting = false;
            key = key.ToLower();
            if (nl.Count == 0)
            {
                bReq_insert_new_app_setting = true;
            }
            else
            {
                bReq_insert_new_app_setting = true;
                string the_key = string.Empty;
                for (int i = 0; i < nl.Count; ++i)
                {
                    if (nl.Item(i).NodeType == XmlNodeType.Element)
                    {
                        the_key = GetAttributeValue(nl.Item(i), "key");
                        if (CFuncs.IsEqual(the_key, key))
                        {
                            SetAttributeValue(nl.Item(i), "value", value);
                            bReq_insert_new_app_setting = false;
                            break; //found, no need to loop
                        }
                    }
                }
            }

            if (bReq_insert_new_app_setting)
            {
                XmlNode new_node = _doc.CreateElement("add");
                SetAttributeValue(new_node, "key", key);
                SetAttributeValue(new_node, "value", value);

                XmlNodeList myNodes = _doc.GetElementsByTagName(SECTION_APP_SETTINGS);
                myNodes.Item(0).AppendChild(new_node);
            }
        }

        /// <summary>
        /// Works like DoSaveAppSettings, but for the first connectionStrings section.
        /// </summary>
        protected void DoSaveConnectString(string name, string connectionString, string provider)
        {
            XmlNodeList myNodes = _doc.GetElementsByTagName(SECTION_CONNNECTION_STRINGS);
            bool bCreate_connection_strings = true;
            if (myNodes != null && myNodes.Count > 0)
            {
                myNodes = myNodes.Item(0).ChildNodes;
                bCreate_connection_strings = false;
            }
            if (bCreate_connection_strings)
            {
                myNodes = _doc.GetElementsByTagName("configuration");
                XmlNode app_settings_node;
                if (myNodes == null || myNodes.Count == 0)
                {
                    app_settings_node = _doc.CreateElement("configuration");
                    _doc.AppendChild(app_settings_node);
                }
                else
                {
                    app_settings_node = myNodes.Item(0);
                }
                XmlNode sub_node = _doc.CreateElement(SECTION_CONNNECTION_STRINGS);
                app_settings_node.AppendChild(sub_node);
                myNodes = sub_node.ChildNodes;
            }

            DoSetConnectionString(myNodes, name, connectionString, provider);
        }

        /// <summary>
        /// Unlike the app settings loop, this one does not stop at the first match, so every add
        /// element with the same name is updated. An existing providerName is replaced only when a
        /// non-empty provider is given; a new element always gets the attribute, empty or not.
        /// </summary>
        protected void DoSetConnectionString(XmlNodeList nl, string name, string connectionString, string provider)
        {
            bool bReqNewSetting = false;
            name = name.ToLower();
            if (nl.Count == 0)
            {
                bReqNewSetting = true;
            }
            else
            {
                bReqNewSetting = true;
                for (int i = 0; i < nl.Count; ++i)
                {
                    if (nl.Item(i).NodeType == XmlNodeType.Element)
                    {
                        if (CFuncs.IsEqual(GetAttributeValue(nl.Item(i), "name"), name))
                        {
                            SetAttributeValue(nl.Item(i), "connectionString", connectionString);
                            if (!CFuncs.IsEmpty(provider))
                            {
                                SetAttributeValue(nl.Item(i), "providerName", provider);
                            }
                            bReqNewSetting = false;
                        }
                    }
                }
            }
            if (bReqNewSetting)
            {
                XmlNode x_node = _doc.CreateElement("add");
                SetAttributeValue(x_node, "name", name);
                SetAttributeValue(x_node, "connectionString", connectionString);
                SetAttributeValue(x_node, "providerName", provider);
                XmlNodeList myNodes = _doc.GetElementsByTagName(SECTION_CONNNECTION_STRINGS);
                myNodes.Item(0).AppendChild(x_node);
            }

        }

        /// <summary>
        /// Missing key or value attributes are read as empty strings.
        /// </summary>
        protected void DoLoadAppSettings()
        {
            XmlNodeList nl = _doc.GetElementsByTagName(SECTION_APP_SETTINGS);
            if (nl == null || nl.Count == 0)
                return;

            nl = nl.Item(0).ChildNodes;
            for (int i = 0; i < nl.Count; ++i)
            {
                if (nl.Item(i).NodeType == XmlNodeType.Element)
                {
                    // The dictionary's Add throws ArgumentException when two entries have the same
                    // key once lowercased, and that exception escapes Load.
                    _app_settings.Add(GetAttributeValue(nl.Item(i), "key").ToLower(),
                        GetAttributeValue(nl.Item(i), "value"));
                }
            }
        }

        /// <summary>
        /// Each element child becomes one ConnectionStringItem with a lowercased name, in document
        /// order.
        /// </summary>
        protected void DoLoadConnectStrings()
        {
            XmlNodeList nl = _doc.GetElementsByTagName(SECTION_CONNNECTION_STRINGS);
            if (nl == null || nl.Count == 0)
                return;

            nl = nl.Item(0).ChildNodes;
            ConnectionStringItem cs;
            for (int i = 0; i < nl.Count; ++i)
            {
                if (nl.Item(i).NodeType == XmlNodeType.Element)
                {
                    cs = new ConnectionStringItem();
                    cs.Name = GetAttributeValue(nl.Item(i), "name").ToLower();
                    cs.ConnectionString = GetAttributeValue(nl.Item(i), "connectionString");
                    cs.ProviderName = GetAttributeValue(nl.Item(i), "providerName");
                    _connection_strings.Add(cs);
                }
            }
        }

        /// <summary>
        /// A missing attribute, or a node with no attributes, makes the dereference throw; that is
        /// caught and returns an empty string.
        /// </summary>
        protected string GetAttributeValue(XmlNode n, string attribute)
        {
            try
            {
                return n.Attributes[attribute].Value;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// When the attribute is absent, the failed assignment throws and a new attribute is
        /// created from _doc and appended to the node.
        /// </summary>
        protected void SetAttributeValue(XmlNode n, string attribute_name, string attribute_value)
        {
            try
            {
                n.Attributes[attribute_name].Value = attribute_value;
            }
            catch
            {
                // The attribute does not exist so we create it
                XmlAttribute x_attr = _doc.CreateAttribute(attribute_name);
                x_attr.Value = attribute_value;
                n.Attributes.Append(x_attr);
            }
        }
        #endregion ============================================================================================================

        #region PROPERTIES ====================================================================================================
        /// <summary>
        /// Returns the same dictionary typed as Dictionary, so the lowercasing indexer of
        /// CAppSettings does not apply: keys must be passed lowercase, and an unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        [System.Obsolete("20-oct-09-renteza-please use AppSettings2")]
        public Dictionary<string, string> AppSettings
        {
            get
            {
                return _app_settings;
            }
        }

        /// <summary>
        /// Returns the same dictionary typed as CAppSettings, so its indexer lowercases keys.
        /// </summary>
        public CAppSettings AppSettings2
        {
            get
            {
                return _app_settings;
            }
        }

        public List<ConnectionStringItem> ConnectionStrings
        {
            get
            {
                return _connection_strings;
            }
        }
        #endregion

        /// <summary>
        /// The new indexer hides the base one only when the static type is CAppSettings. The getter
        /// returns null for a missing key, because TryGetValue overwrites the initial empty string
        /// with the default value. The setter adds or replaces the lowercased key, and a null key
        /// throws on ToLower.
        /// </summary>
        public class CAppSettings : Dictionary<string, string>
        {
            public new string this[string key]
            {
                get
                {
                    string val = string.Empty;
                    TryGetValue(key.ToLower(), out val);
                    return val;
                }
                set
                {
                    if (ContainsKey(key.ToLower()))
                    {
                        base[key.ToLower()] = value;
                    }
                    else
                    {
                        Add(key.ToLower(), value);
                    }
                }
            }
        }


        /// <summary>
        /// Only the in-memory items are changed; the file reflects the change after Save.
        /// </summary>
        public void ChangeAllDataSource(string new_data_source)
        {
            for (int i = 0; i < _connection_strings.Count; ++i)
            {
                _connection_strings[i].ChangeDataSource(new_data_source);
            }
        }

        /// <summary>
        /// Works on the document directly, not on the collections. It takes the first system.web
        /// element and sets the theme attribute on its first element child whose name matches
        /// "Pages" under CFuncs.IsEqual. Nothing happens when either element is absent, and the
        /// change is written on the next Save.
        /// </summary>
        public void SetPagesTheme(string theme)
        {
            XmlNodeList nl = _doc.GetElementsByTagName(SECTION_SYSTEM_WEB);
            if (nl == null || nl.Count == 0)
                return;

            nl = nl.Item(0).ChildNodes;
            for (int i = 0; i < nl.Count; ++i)
            {
                if (nl.Item(i).NodeType == XmlNodeType.Element)
                {
                    if (CFuncs.IsEqual(nl.Item(i).Name, SECTION_SYSTEM_WEB_PAGES))
                    {
                        XmlNode n = nl.Item(i);
                        SetAttributeValue(n, SECTION_SYSTEM_WEB_PAGES_THEME, theme);
                        return;
                    }
                }
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }



        #endregion

    }
}
