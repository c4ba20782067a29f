/* STAND-IN for the ColorPicker2 client script, which no registry here serves. Only what
   CColorPickerCtl calls: new ColorPicker('window') and select(input, anchorName). A grid of the
   216 web colours opens in a window at the anchor (PopupWindow.js); a click writes #rrggbb into
   the input. */
function ColorPicker(kind) {
    var self = this;
    this.popup = new PopupWindow();
    this.popup.setSize(290, 200);
    this.popup.autoHide();
    this.popup.onClick = function (target) {
        var color = target.getAttribute('data-color');
        if (color) {
            self.input.value = color;
            self.popup.hidePopup();
        }
    };
}

ColorPicker.prototype.select = function (input, anchorName) {
    var steps = ['00', '33', '66', '99', 'cc', 'ff'], h = '<html><head><title>Colour</title></head><body><table cellspacing="1">';
    for (var r = 0; r < 6; r++) {
        for (var half = 0; half < 2; half++) {
            h += '<tr>';
            for (var g = half * 3; g < half * 3 + 3; g++) {
                for (var b = 0; b < 6; b++) {
                    var color = '#' + steps[r] + steps[g] + steps[b];
                    h += '<td data-color="' + color + '" title="' + color + '" style="background:' + color + ';width:12px;height:12px;cursor:pointer"></td>';
                }
            }
            h += '</tr>';
        }
    }
    this.input = input;
    this.popup.populate(h + '</table></body></html>');
    this.popup.showPopup(anchorName);
};
