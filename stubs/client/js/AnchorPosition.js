/* STAND-IN for the AnchorPosition client script, which no registry here serves. The screen
   position of a named anchor (<a name="...">), where PopupWindow.js opens its window. */
function getAnchorWindowPosition(anchorName) {
    var anchor = document.getElementsByName(anchorName)[0] || document.getElementById(anchorName);
    var rect = anchor ? anchor.getBoundingClientRect() : { left: 0, bottom: 0 };
    return {
        x: Math.round(window.screenX + (window.outerWidth - window.innerWidth) + rect.left),
        y: Math.round(window.screenY + (window.outerHeight - window.innerHeight) + rect.bottom)
    };
}
