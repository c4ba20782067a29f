/* The project's own client functions that the library's server code calls. */

/* Message boxes of JsFunctionExtension.ShowMsgWithJs (AlertMsgIn.DivHtml): the message is shown,
   then the callback, if any, runs. */
var msgbox = {
    show: function (msg, callback) { alert(msg); if (callback) { callback(); } },
    err: function (msg, callback) { alert('Error: ' + msg); if (callback) { callback(); } },
    warn: function (msg, callback) { alert('Warning: ' + msg); if (callback) { callback(); } }
};
