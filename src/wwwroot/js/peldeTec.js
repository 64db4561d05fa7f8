// The JavaScript functions that the components call through IJSRuntime.

function focusableElements() {
    return Array.from(document.querySelectorAll('input, select, textarea, button, a[href]'))
        .filter(function (e) { return !e.disabled && e.tabIndex >= 0 && e.offsetParent !== null; });
}

// Moves the focus to the next focusable element of the page, or to the previous one when next is false.
function focusNextElement(next) {
    var list = focusableElements();
    var index = list.indexOf(document.activeElement);
    var target = list[index + (next === false ? -1 : 1)];
    if (target) target.focus();
}

// Focuses the element with this id; one that can't take the focus passes it on in the direction of next.
function setFocus(id, next) {
    var el = document.getElementById(id);
    if (!el) return;
    if (el.disabled || el.offsetParent === null) {
        var list = focusableElements();
        var after = list.filter(function (e) { return el.compareDocumentPosition(e) & (next === false ? Node.DOCUMENT_POSITION_PRECEDING : Node.DOCUMENT_POSITION_FOLLOWING); });
        el = next === false ? after[after.length - 1] : after[0];
        if (!el) return;
    }
    el.focus();
    if (el.select) el.select();
}
