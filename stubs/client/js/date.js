/* STAND-IN for the date client script, which no registry here serves: the date formatting that
   CalendarPopup.js uses. Tokens: yyyy, yy, MMM, MM, M, dd, d. */
var MONTH_NAMES = ['Jan', 'Feb', 'Mar', 'Apr', 'May', 'Jun', 'Jul', 'Aug', 'Sep', 'Oct', 'Nov', 'Dec'];

function formatDate(date, format) {
    function pad(n) { return (n < 10 ? '0' : '') + n; }
    var y = date.getFullYear(), m = date.getMonth() + 1, d = date.getDate();
    return format.replace(/yyyy|yy|MMM|MM|M|dd|d/g, function (token) {
        switch (token) {
            case 'yyyy': return '' + y;
            case 'yy': return pad(y % 100);
            case 'MMM': return MONTH_NAMES[m - 1];
            case 'MM': return pad(m);
            case 'M': return '' + m;
            case 'dd': return pad(d);
            default: return '' + d;
        }
    });
}
