/*
 * Wraps one System.Configuration.Configuration obtained through CFuncs.GetDllConfig, either from
 * an object or from a file path. Reads, writes and removals act on its appSettings in memory, and
 * nothing reaches disk until Save. Load must return true before any other member is used, since
 * they all dereference the loaded configuration.
 */
using System;

using System.Configuration;
using System.Web.Hosting;

namespace Alnovo.Common

{
    public class CConfigFile : IDisposable 
    {
        protected System.Configuration.Configuration _oConfig = null;

        public bool Load(object obj_class)
        {
            _oConfig = CFuncs.GetDllConfig(obj_class);
            return (_oConfig != null);
        }

        public bool Load(string sConfig_file)
        {
            _oConfig = CFuncs.GetDllConfig(sConfig_file);
            return (_oConfig != null);
        }

        public System.Configuration.Configuration ConfigFile
        {
            get
            {
                return _oConfig;
            }
        }

        public string ReadConfig(string sKey)
        {
            try
            {
                // A missing key gives a null entry, whose dereference throws and is caught, so a
                // missing key and an empty value both come back as an empty string.
                return _oConfig.AppSettings.Settings[sKey].Value.ToString();
            }
            catch
            {
                //missing app key
                return String.Empty;
            }
        }

        public void WriteConfig(string sKey, string sValue)
        {
            // Writes add the key when it is absent and overwrite its value otherwise.
            if (_oConfig.AppSettings.Settings[sKey] == null) _oConfig.AppSettings.Settings.Add(sKey, sValue);
            else _oConfig.AppSettings.Settings[sKey].Value = sValue;
        }

        public bool RemoveConfig(string sKey)
        {
            if (_oConfig.AppSettings.Settings[sKey] != null)
            {
                _oConfig.AppSettings.Settings.Remove(sKey);
                return true;
            }
            return false;
        }

        public void Save()
        {
            _oConfig.Save();
        }

        #region IDisposable Members

        public  void Dispose()
        {
            // Dispose only drops the reference, so changes not yet saved are lost.
            if (_oConfig != null) _oConfig = null;
        }

        #endregion
    }
}
