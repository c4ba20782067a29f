/*
 * Holds process-wide CSS class names for the web controls: a lookup from control kind to class,
 * built on the first read of Css, and a settable default class name.
 */
using System.Collections.Generic;
using Alnovo.Common;

namespace Alnovo.Controls
{
    public class CControlsSettings
    {
        private static Dictionary<CelWebControlTypeEnum, string> _css_dict = null;
        private static void InitCssDictionary()
        {
            _css_dict = new Dictionary<CelWebControlTypeEnum, string>();

            _css_dict[CelWebControlTypeEnum.LABEL] = "cell_text";

            _css_dict[CelWebControlTypeEnum.TITLE_LABEL]  = "title_text";
            _css_dict[CelWebControlTypeEnum.TITLE_LABEL2] = "title_text2";

            _css_dict[CelWebControlTypeEnum.DROP_DOWN_LIST] = "txt_input";

            _css_dict[CelWebControlTypeEnum.LIST_CONTROL] = "txt_input";

            _css_dict[CelWebControlTypeEnum.TEXT_BOX]          = "txt_input";
            _css_dict[CelWebControlTypeEnum.TEXT_BOX_DISABLED] = "txt_display";

            _css_dict[CelWebControlTypeEnum.RADION_BUTTON_LIST] = "cell_text";

        } // end-sub

        /// <summary>
        /// Returns the shared dictionary itself, so entries a caller changes apply to every later
        /// lookup in the application.
        /// </summary>
        public static Dictionary<CelWebControlTypeEnum, string> Css
        {
            get
            {
                if (_css_dict == null)
                {
                    InitCssDictionary();
                }

                return _css_dict;
            }
        }


        /// <summary>
        /// Starts as the same class the lookup maps LABEL to.
        /// </summary>
        private static string _default_css = "cell_text";
        public static string DefaultCss
        {
            get
            {
                return _default_css;
            }
            // Assigning a value that CFuncs.IsEqual treats as equal to the current one leaves the
            // field as it is.
            set
            {
                if (CFuncs.IsEqual(_default_css, value) == true)
                    return;

                _default_css = value;

            } // end-set
        } // end-prop

    } // end-class-def
}
