// Module imported by Upload: drops and clicks on the thumbnail grid feed its hidden file input.
export function init(dotnetRef, dropZone, input) {
    function onDragOver(e) {
        e.preventDefault();
        dropZone.classList.add('drag-over');
    }

    function onDragLeave() {
        dropZone.classList.remove('drag-over');
    }

    function onDrop(e) {
        e.preventDefault();
        dropZone.classList.remove('drag-over');
        input.files = e.dataTransfer.files;
        // InputFile reads the files on "change".
        input.dispatchEvent(new Event('change'));
        dotnetRef.invokeMethodAsync('DropAlert', '');
    }

    function onClick(e) {
        if (e.target === dropZone) input.click();
    }

    dropZone.addEventListener('dragover', onDragOver);
    dropZone.addEventListener('dragleave', onDragLeave);
    dropZone.addEventListener('drop', onDrop);
    dropZone.addEventListener('click', onClick);

    return {
        dispose: function () {
            dropZone.removeEventListener('dragover', onDragOver);
            dropZone.removeEventListener('dragleave', onDragLeave);
            dropZone.removeEventListener('drop', onDrop);
            dropZone.removeEventListener('click', onClick);
        }
    };
}
