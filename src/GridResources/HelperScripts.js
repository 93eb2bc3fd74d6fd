// Client helpers of the grid: open one of the list's own forms in a dialog window instead of
// following the click (no postback, no jump to "#").
function showListFormDialog(event, url) {
    if (event.preventDefault) {
        event.preventDefault();
    }
    event.returnValue = false;
    window.open(url, "listFormDialog", "width=760,height=600,resizable=yes,scrollbars=yes");
    return false;
}

function showEditInsertForm(event, url) {
    return showListFormDialog(event, url);
}

function showDisplayForm(event, url) {
    return showListFormDialog(event, url);
}
