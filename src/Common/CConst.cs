namespace Alnovo.Common
{
    /// <summary>
    ///Summary description for CConst
    /// </summary>
    public sealed class CConst
    {
        /// <summary>
        /// Text form of Guid.Empty, kept as a string for comparing against string values.
        /// </summary>
        public static readonly string  EMPTY_GUID = "00000000-0000-0000-0000-000000000000";

        #region for session cached name =================================================================
        //General
        public const string CBO_LANG_UID = "cbo_lang_uid";
        public const string CBO_CO_UID = "cbo_co_uid";
        public const string CBO_ORG_UID = "cbo_org_uid";
        public const string CBO_APP_UID = "cbo_app_uid";

        public const string APP_ID = "app_id"; //used in module application tb_order, adduser module, etc
        public const string APP_UID = "app_uid";
        public const string APP_CODE = "app_code";
        public const string CO_ID = "co_id";
        public const string LANGUAGE = "language"; //used by order module
        public const string MODULE_ID = "module_id"; //used by order module
        public const string MODULE_CONFIG_LIST = "module_config_list";
        public const string ORG_ID = "org_id"; // organization.org_id
        public const string SEL_MODULE = "sel_module"; //SelectedModule object
        public const string SELECTED_LANG = "selected_lang"; //used by lang module, just for site master
        public const string SMTP_SETTINGS = "smtp_settings"; //for email

        //for sign in and sign out session
        public const string JUST_SIGN_IN = "just_sign_in";
        public const string USER_ID = "user_id"; //use in product
        public const string USER_OBJ = "user_obj";
        public const string USER_SESS_UID = "user_sess_uid";
        public const string SESS_USER_LOGIN_ID = "user_login_id";
        public const string USER_SECURITY_SESS_UID = "user_security_sess_uid"; //user_status_more.user_security_uid

        //development settings
        public const string SESS_URL_REQUEST = "url_request";
        public const string SESS_LAST_ACCESS_INFO = "last_access_info";
        public const string SESS_PARAM_NAME_PREFIX = "sess_param_name_prefix";


        //used in all co related modules
        public const string UPLOAD_PATH = "upload_path";
        public const string DISPLAY_PATH = "upload_path_display";
        public const string IMAGES_PATH = "img_path";
        public const string OUTPUT_PATH = "output_path"; //used in module product.ConfigList.config
        public const string CONFIG_TEMPORARY_FOLDERS = "temp_folders";
        public const string CONFIG_SUPPORT_EMAIL = "support_email";
        public const string CONFIG_APP_TITLE = "app_title";

        public const int UPLOAD_FILE_SHARING_FOLDER = 0;
        public const int UPLOAD_FILE_IMAGE_FOLDER = 1;

        //for Maintenance.aspx
        public const string SOURCE_PG = "source_pg";

        //for read from web.config file
        public const string MAINTENANCE_PG = "maintenance_pg";
        public const string WEB_LOG_TIME_ZONE_INTERVAL = "web_log_time_zone_interval";
        public const string DATABASE_CONNECTION_STRING = "ConnectionString";
        public const string LOG_DATABASE_CONNECTION_STRING = "log_connectionString";

        #endregion

        #region for exception error log handling ==========================================
        /// <summary>
        /// Key for the error message shown when a record is still in use.
        /// </summary>
        public const string ERR_REC_IN_USED = "err_record_in_used";
        #endregion

        #region general
        public const string ZERO = "0";
        public const string ZERO_AMOUNT = "0.00";
        public const string DASH = "-";


        //used everywhere
        public const int NOT_IN_USE = 0;
        public const int IS_IN_USE = 1;


        /// <summary>
        /// NO is 2, not 0, so 0 can stand for a value that was never set.
        /// </summary>
        public const int YES = 1;
        public const int NO = 2;


        public const string HTML_BR = "<br>";

        #region for Ajax response
        /// <summary>
        /// Plain-text results sent back to Ajax callers. Client script compares against these exact
        /// strings.
        /// </summary>
        public const string TEXT_OK = "ok";
        public const string TEXT_FAILED = "failed";
        public const string TEXT_INVALID_SESSION = "invalid_session"; //Returned from Ajax request to indicate invalid session.
        public const string TEXT_ACCESS_DENY = "access_deny";
        public const string TEXT_ACCESS_DENY_PROPER = "Access deny";
        public const string TEXT_RELOAD = "reload";

        public const string TEXT_UNKNOWN = "?";

        public const string TEXT_SPACE = " ";
        public const string TEXT_COMMA = ",";
        public const string TEXT_DOT = ".";

        public const string TEXT_ALL = "(All)";

        #endregion

        #region variable name for form and querystring
        /// <summary>
        /// Names of form fields and query-string parameters. The pages that read them must use the
        /// same spelling.
        /// </summary>
        public const string AXN = "axn"; //used in traffic module
        public const string AXN2 = "axn2"; //used in artwork upload module
        public const string ID = "id";
        public const string MSG = "msg";

        public const string JSON_DATA0 = "jsondata0";
        public const string JSON_DATA = "jsondata";
        public const string JSON_DATA_FOUND = "jsondata_found"; //used by ajax auto complete autoCompleteDataSource method to store data found in jsondata
        public const string CODE = "code"; //used in CoListXmlHttp.aspx and in other module for autocomplete popup
        public const string IS_ENCODED = "is_encoded"; //used in dis_num1 module need to encode the parameter from client side

        #endregion

        #endregion

    }
}
