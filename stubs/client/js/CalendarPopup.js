/* STAND-IN for the CalendarPopup client script, which no registry here serves. Only what
   CCalendarCtl calls: new CalendarPopup(), showYearNavigation(), select(input, anchorName, format).
   A month calendar opens at the anchor (PopupWindow.js), with month and, when shown, year
   navigation; a picked day is written into the input in the format (date.js). */
function CalendarPopup() {
    var self = this;
    this.yearNavigation = false;
    this.popup = new PopupWindow();
    this.popup.setSize(230, 220);
    this.popup.autoHide();
    this.popup.onClick = function (target) { self.clicked(target); };
}

CalendarPopup.prototype.showYearNavigation = function () {
    this.yearNavigation = true;
};

CalendarPopup.prototype.select = function (input, anchorName, format) {
    var d = new Date(input.value);
    if (isNaN(d.getTime())) { d = new Date(); }
    this.input = input;
    this.format = format;
    this.month = new Date(d.getFullYear(), d.getMonth(), 1);
    this.popup.populate(this.html());
    this.popup.showPopup(anchorName);
};

CalendarPopup.prototype.clicked = function (target) {
    var nav = target.getAttribute('data-nav'), day = target.getAttribute('data-day');
    if (nav) {
        this.month = new Date(this.month.getFullYear(), this.month.getMonth() + parseInt(nav, 10), 1);
        this.popup.populate(this.html());
    } else if (day) {
        var d = new Date(this.month.getFullYear(), this.month.getMonth(), parseInt(day, 10));
        this.input.value = formatDate(d, this.format);
        this.popup.hidePopup();
    }
};

CalendarPopup.prototype.html = function () {
    function link(nav, text) { return '<a href="#" data-nav="' + nav + '">' + text + '</a> '; }
    var y = this.month.getFullYear(), m = this.month.getMonth();
    var days = new Date(y, m + 1, 0).getDate(), first = this.month.getDay();
    var h = '<html><head><title>Calendar</title><style>td { text-align: center; } a { text-decoration: none; }</style></head><body>' +
        '<table><tr><td colspan="7">' + (this.yearNavigation ? link(-12, '&laquo;') : '') + link(-1, '&lsaquo;') +
        '<b>' + formatDate(this.month, 'MMM yyyy') + '</b> ' + link(1, '&rsaquo;') + (this.yearNavigation ? link(12, '&raquo;') : '') +
        '</td></tr><tr><th>Su</th><th>Mo</th><th>Tu</th><th>We</th><th>Th</th><th>Fr</th><th>Sa</th></tr><tr>';
    for (var i = 0; i < first; i++) { h += '<td></td>'; }
    for (var d = 1; d <= days; d++) {
        if ((first + d - 1) % 7 == 0 && d > 1) { h += '</tr><tr>'; }
        h += '<td><a href="#" data-day="' + d + '">' + d + '</a></td>';
    }
    return h + '</tr></table></body></html>';
};
