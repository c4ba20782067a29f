/* STAND-IN for the jQuery decimalMask plug-in, which no registry here serves. Only the call that
   CNumericBoxFormatter writes: $(sel).decimalMask({ separator, decSize, intSize, allowNegative }).
   The box takes digits and one separator, at most intSize digits before it and decSize after it,
   and a leading minus only when allowNegative is true; any other key or paste is refused. */
(function ($) {
    $.fn.decimalMask = function (options) {
        var sep = options.separator.replace(/[.*+?^${}()|[\]\\]/g, '\\$&');
        var re = new RegExp('^' + (options.allowNegative ? '-?' : '') + '\\d{0,' + options.intSize + '}' +
            (options.decSize > 0 ? '(' + sep + '\\d{0,' + options.decSize + '})?' : '') + '$');

        return this.each(function () {
            var box = this, last = re.test(box.value) ? box.value : '';
            $(box).bind('keypress', function (e) {
                if (e.which < 32 || e.ctrlKey || e.metaKey) { return; }
                var v = box.value;
                v = v.substring(0, box.selectionStart) + String.fromCharCode(e.which) + v.substring(box.selectionEnd);
                if (!re.test(v)) { e.preventDefault(); }
            }).bind('input keyup', function () {
                if (re.test(box.value)) { last = box.value; } else { box.value = last; }
            });
        });
    };
})(jQuery);
