/* STAND-IN for the date client script, which no registry here serves: the date formatting that
   CalendarPopup.js uses. Tokens: yyyy, MMM, MM, dd. */
var MONTH_NAMES = ['Jan', 'Feb', 'Mar', 'Apr', 'May', 'Jun', 'Jul', 'Aug', 'Sep', 'Oct', 'Nov', 'Dec'];

function formatDate(date, format) {
    function pad(n) { return (n < 10 ? '0' : '') + n; }
    var y = date.getFullYear(), m = date.getMonth() + 1, d = date.getDate();
    return format.replace(/yyyy|MMM|MM|dd/g, function (token) {
        switch (token) {
            case 'yyyy': return '' + y;
            case 'MMM': return MONTH_NAMES[m - 1];
            case 'MM': return pad(m);
            default: return pad(d);
        }
    });
}
