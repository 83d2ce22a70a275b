// Page functions the Razor UI calls through IJSRuntime.

// byte[] arrives as a Uint8Array; the object URL is used as an <img src>.
window.byteToUrl = function (bytes) {
    return URL.createObjectURL(new Blob([bytes], { type: 'image/jpeg' }));
};

window.revokeUrl = function (url) {
    URL.revokeObjectURL(url);
};

// "drag-over" highlights the drop area; "" clears it.
window.updateDropAreaStyle = function (cssClass) {
    var area = document.getElementById('dropArea');
    if (!area) return;
    area.classList.remove('drag-over');
    if (cssClass) area.classList.add(cssClass);
};
