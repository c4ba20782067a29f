using System;
using System.Threading;
using System.Configuration;
using System.Diagnostics;


namespace Alnovo.Common
{
    /// <summary>
    /// generic class to read configuration file values for your application
    /// accomodates defaults and casting to the type same as defaultValue,
    /// read from the Web.config file.
    /// </summary>
    /// <typeparam name="T">the type you are expecting</typeparam>
    public sealed class CConfigItem<T> where T : new()
    {
        public delegate object ReadValue();
        private T _value;
        private bool _bRead_setting = false;
        private string _sConfig_app_key = String.Empty;

        /// <summary>
        /// use for getting read config settings from
        /// a class inherited from GetPropertyValue
        /// </summary>
        public event ReadValue OnReadValue = null;


        /// <summary>
        /// constructor used when your are reading from
        /// your own datastore but need to specify a default value
        /// </summary>
        /// <param name="default_value"></param>
        public CConfigItem(T default_value)
        {
            _value = default_value;
            _sConfig_app_key = String.Empty;
            _bRead_setting = false;
        }

        /// <summary>
        /// reading config values from <appSettings> section
        /// </summary>
        /// <param name="sConfig_app_key"></param>
        /// <param name="default_value"></param>
        public CConfigItem(string sConfig_app_key, T default_value)
            : this(default_value)
        {
            _sConfig_app_key = sConfig_app_key;
        }

        /// <summary>
        /// reads the value. If your are passing in a config key,
        /// it will try to find it in configurationmanager.
        /// The value is cached after the first read.
        /// </summary>
        public T Value
        {
            get
            {
                // cache the Config after first use
                if (_bRead_setting == true)
                {
                    // Once read, the value is never read again, even if the config file or the
                    // event handler would now give a different value.
                    return _value;
                }

                //if the ConfigKey is Empty, then check to see if there
                //is any event OnReadValue handled            
                if (CFuncs.IsEmpty(_sConfig_app_key))
                {
                    // With no key, the event handler is the only source of the value. Leaving both
                    // unset throws on every read, because the flag is never set.
                    if (OnReadValue == null)
                    {
                        throw new ArgumentNullException(
                            "Either OnReadValue event or ConfigKey property must be set.");
                    }
                    //get any value we return
                    object sValue = OnReadValue();
                    // A null from the handler keeps the default value.
                    SetValue(sValue);
                }
                else
                {
                    //read our value 
                    ReadValueFromConfig();
                }
                // The value is marked as read even when conversion failed or the key was missing.
                // The default then stays in place for good.
                _bRead_setting = true;


                //if all goes, then just return
                return _value;
            }
        }

        /// <summary>
        /// returns the config key to be used in the ConfigurationManager.AppSettings class
        /// </summary>
        public string ConfigKey
        {
            get
            {
                return _sConfig_app_key;
            }
        }

        /// <summary>
        /// reads the value from the appSettings section of the config file.
        /// An empty value keeps the default value.
        /// </summary>
        private void ReadValueFromConfig()
        {
            if (CFuncs.IsEmpty(_sConfig_app_key))
            {
                throw new Exception("ConfigKey property cannot be blank. You should set it when you passing it to the constructor.");
            }

            try
            {
                // Reads the process's own appSettings, not the file passed to CConfigFile.
                string sApp_config_value = ConfigurationManager.AppSettings[_sConfig_app_key];

                if (CFuncs.IsEmpty(sApp_config_value))
                {
                    return;
                }

                try
                {
                    SetValue(sApp_config_value);
                }
                catch (Exception exx)
                {
                    // ThreadAbortException is not logged, because it is raised again once the
                    // catch ends.
                    if (!(exx is ThreadAbortException))
                    {
                        CLogEx.AppendError(exx);
                    }
                    Debug.Print( 
                        string.Format("Failed to convert the web.config app item: '{0}' VALUE: '{1}'",_sConfig_app_key,sApp_config_value));
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ThreadAbortException))
                {
                    CLogEx.AppendError(ex);
                }

            }

        }

        #region PRIVATE METHODS ============================================================================================

        

        /// <summary>
        /// Short and int go through ToInt; Int64 goes through ToLong, so its full range is kept.
        /// Decimal and float go through double.
        /// </summary>
        private void SetValue(object result)
        {
            if (result == null) { return; }

            Type T3 = typeof(T);
            if ((T3 == typeof(short)) || (T3 == typeof(int)))
            {
                _value = (T)Convert.ChangeType(CFuncs.ToInt(result), T3);
            }
            else if (T3 == typeof(Int64))
            {
                _value = (T)(object)CFuncs.ToLong(result);
            }
            else if ((T3 == typeof(decimal)) || (T3 == typeof(double)) || (T3 == typeof(float)))
            {
                _value = (T)Convert.ChangeType(CFuncs.ToDbl(result), T3);
            }
            else if (T3 == typeof(DateTime))
            {
                _value = (T)(object)CFuncs.FromSysDate2(result);
            }
            else if (T3 == typeof(Boolean))
            {
                _value = (T)(object)CFuncs.ToBool(result);
            }
            else
            {
                // Any other type is a direct cast. A string from the config works for T = string;
                // for other types the cast throws, and the default is kept.
                _value = (T)result;
            }

        }
        #endregion

        
        
    }
}
