/* STAND-IN for the old jQuery autocomplete plug-in, which no registry here serves (the npm
   packages of that name have other call forms). Only the call that CAutoCompleteFormatter writes:
   $(sel).autocomplete(url[, { extraParams: { name: value or function } }]). As the user types, it
   asks url with q, limit and each extra parameter, reads one item per line as
   CAutoCompleteFormatter.WriteItem writes them, and lists them under the box; a click writes the
   item into the box. */
(function ($) {
    $.fn.autocomplete = function (url, options) {
        options = $.extend({ delay: 300, max: 10, extraParams: {} }, options);

        return this.each(function () {
            var box = $(this).attr('autocomplete', 'off'), popup = null, timer = null, asked = null;

            function hide() {
                if (popup) { popup.remove(); popup = null; }
            }

            function show(items) {
                hide();
                if (items.length == 0) { return; }
                var ul = $('<ul />');
                $.each(items, function (i, item) { $('<li />').text(item).appendTo(ul); });
                var pos = box.offset();
                popup = $('<div class="ac_results" />').append(ul)
                    .css({ left: pos.left, top: pos.top + box.outerHeight(), minWidth: box.outerWidth() }).appendTo(document.body);
                popup.on('mousedown', 'li', function () {
                    asked = $(this).text();
                    box.val(asked).change();
                    hide();
                });
            }

            function ask() {
                var q = box.val();
                if (q == asked) { return; }
                asked = q;
                if (q.length == 0) { hide(); return; }
                var data = { q: q, limit: options.max };
                $.each(options.extraParams, function (name, value) {
                    data[name] = $.isFunction(value) ? value() : value;
                });
                $.get(url, data, function (text) {
                    if (box.val() != q) { return; }
                    show($.grep(text.split(/\r?\n/), function (line) { return line.length > 0; }));
                }, 'text');
            }

            box.bind('keyup', function (e) {
                if (e.which == 27) { hide(); return; }
                clearTimeout(timer);
                timer = setTimeout(ask, options.delay);
            }).bind('blur', hide);
        });
    };
})(jQuery);
