/* STAND-IN for the jQuery calendrical time picker, which no registry here serves. Only the call
   that JsFunctionLib.IncludeJQuery_timepicker writes: $('.timepicker').calendricalTime({ isoTime: true }).
   A list of the times of the day, every half hour, opens under the box; a click writes HH:mm. */
(function ($) {
    function pad(n) { return (n < 10 ? '0' : '') + n; }

    $.fn.calendricalTime = function (options) {
        return this.each(function () {
            var box = $(this).attr('autocomplete', 'off'), popup = null;

            function hide() {
                if (popup) { popup.remove(); popup = null; }
            }

            box.bind('focus click', function () {
                if (popup) { return; }
                var ul = $('<ul />'), selected = null;
                for (var m = 0; m < 24 * 60; m += 30) {
                    var t = pad(Math.floor(m / 60)) + ':' + pad(m % 60);
                    var li = $('<li />').text(t).appendTo(ul);
                    if (t <= box.val()) { selected = li; }
                }
                if (selected) { selected.addClass('selected'); }
                var pos = box.offset();
                popup = $('<div class="calendricalTimePopup" />').append(ul)
                    .css({ left: pos.left, top: pos.top + box.outerHeight() }).appendTo(document.body);
                popup.on('mousedown', 'li', function () {
                    box.val($(this).text()).change();
                    hide();
                });
                if (selected) { popup.scrollTop(selected.position().top); }
            }).bind('blur', hide);
        });
    };
})(jQuery);
