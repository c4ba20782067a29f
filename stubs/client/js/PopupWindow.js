/* STAND-IN for the PopupWindow client script, which no registry here serves. Only what
   CPopupButtonCtl calls (new PopupWindow(), offsetX, offsetY, setSize, autoHide, setUrl,
   showPopup(anchorName)) and what CalendarPopup.js and ColorPicker2.js use: a window of the set
   size, opened at the anchor, showing the URL or the HTML given to populate. */
function PopupWindow() {
    this.offsetX = 0;
    this.offsetY = 0;
    this.width = 200;
    this.height = 200;
    this.url = '';
    this.contents = null;
    this.onClick = null;
    this.popupWindow = null;
    this.name = 'popup_' + (PopupWindow.count = (PopupWindow.count || 0) + 1);
}

PopupWindow.prototype.setSize = function (width, height) {
    this.width = width;
    this.height = height;
};

PopupWindow.prototype.setUrl = function (url) {
    this.url = url;
};

/* The HTML to show instead of a URL; a click in it is handed to onClick with the clicked element. */
PopupWindow.prototype.populate = function (contents) {
    this.contents = contents;
    if (this.popupWindow && !this.popupWindow.closed) { this.write(); }
};

PopupWindow.prototype.write = function () {
    var self = this, doc = this.popupWindow.document;
    doc.open();
    doc.write(this.contents);
    doc.close();
    doc.onclick = function (e) {
        if (self.onClick) { self.onClick(e.target); }
        return false;
    };
};

PopupWindow.prototype.showPopup = function (anchorName) {
    var pos = getAnchorWindowPosition(anchorName);
    var features = 'width=' + this.width + ',height=' + this.height + ',left=' + (pos.x + this.offsetX) +
        ',top=' + (pos.y + this.offsetY) + ',resizable=yes,scrollbars=yes';
    this.popupWindow = window.open(this.contents == null ? this.url : '', this.name, features);
    if (this.contents != null) { this.write(); }
    this.popupWindow.focus();
};

PopupWindow.prototype.hidePopup = function () {
    if (this.popupWindow && !this.popupWindow.closed) { this.popupWindow.close(); }
    this.popupWindow = null;
};

/* A click anywhere in this page closes the window. */
PopupWindow.prototype.autoHide = function () {
    var self = this;
    if (document.addEventListener) { document.addEventListener('mousedown', function () { self.hidePopup(); }, false); }
};
