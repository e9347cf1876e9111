// Page functions the components call through IJSRuntime.
function focusEditor(cssClass) {
    const input = document.querySelector('.' + cssClass + ' input') || document.querySelector('.' + cssClass);
    if (input) input.focus();
    return '';
}

function saveAsFile(fileName, base64) {
    const link = document.createElement('a');
    link.download = fileName;
    link.href = 'data:application/octet-stream;base64,' + base64;
    document.body.appendChild(link);
    link.click();
    document.body.removeChild(link);
}

async function setImageUsingStreaming(imageId, imageStream) {
    const blob = new Blob([await imageStream.arrayBuffer()]);
    document.getElementById(imageId).src = URL.createObjectURL(blob);
}

function resetImage(imageId) {
    document.getElementById(imageId).src = '/img/nopicture.jpg';
}
