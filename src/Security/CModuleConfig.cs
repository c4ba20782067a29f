using System;
using System.Collections.Generic;

namespace Alnovo.Security
{
    /// <summary>
    /// Encapsulate the configuration of a module.
    /// </summary>
    public class CModuleConfig
    {
        public CModuleConfig(int iModule_id, String sModule_path)
        {
            // ModuleGuid stays Guid.Empty with this constructor.
            _module_id = iModule_id;
            _module_path = sModule_path;
        }

        public CModuleConfig(Guid module_id, String sModule_path)
        {
            // ModuleId stays 0 with this constructor, so several such entries would all match
            // GetModulePath(0).
            this.ModuleGuid = module_id;
            _module_path = sModule_path;
        }

        protected int _module_id = 0;
        /// <summary>
        /// Database module id
        /// </summary>
        public int ModuleId
        {
            set { _module_id = value; }
            get { return _module_id; }
        }

        protected String _module_path = String.Empty;
        /// <summary>
        /// Program devirectory to the module program
        /// </summary>
        public string ModulePath
        {
            get { return _module_path; }
            set { _module_path = value; }
        }


        public Guid ModuleGuid { get; set; }
    }

    /// <summary>
    /// Module configuration list
    /// </summary>
    public class CModuleConfigList : List<CModuleConfig>
    {
        /// <summary>
        /// Get the module program path based on module id.
        /// </summary>
        public String GetModulePath(int iModule_id)
        {
            // Returns the first match; if ids repeat, later entries are never seen. An empty
            // string means "not found".
            var ret = this.Find(p => p.ModuleId == iModule_id);
            if (ret == null) return String.Empty;
            return ret.ModulePath;
        }

        public String GetModulePath(Guid module_id)
        {
            // If the list holds entries made with the int constructor, looking up Guid.Empty
            // matches the first of them.
            var ret = this.Find(p => p.ModuleGuid == module_id);
            if (ret == null)
            {
                return string.Empty;
            }
            return ret.ModulePath;
        }
    }
}
