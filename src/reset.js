// AE Employee Directory: the Reset button clears the directory's search boxes and drop-downs and
// searches again, so that the full list shows.
function resetAESDfilter() {
    var inputs = document.querySelectorAll("input[id*='AESDtbox'], select[id*='AESDcombo'], select[id*='cascaded']");
    for (var i = 0; i < inputs.length; i++) {
        inputs[i].value = "";
    }
    document.querySelector("input[id$='FilterButton']").click();
}
