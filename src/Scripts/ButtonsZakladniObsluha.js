// Connects the form's buttons: the element with id "save" saves the form's XML as a file, the file
// input with id "load" loads an XML into the fields.
window.addEventListener('load', function () {
    var save = document.getElementById('save');
    if (save) {
        save.addEventListener('click', function () {
            if (typeof SaveXmlAsFile === 'function') {
                SaveXmlAsFile('form.xml');
            } else {
                DownloadXml(SaveXmlAsReturn(), 'form.xml');
            }
        });
    }
    var load = document.getElementById('load');
    if (load) {
        load.addEventListener('change', function () {
            if (typeof LoadXmlFromInput === 'function') {
                LoadXmlFromInput(load);
            } else {
                ReadFileAsText(load, LoadXmlAsReturnNew);
            }
        });
    }
});
