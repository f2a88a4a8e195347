// Helpers shared by the form scripts. A form field's name is the path of the data element it edits,
// e.g. /Form/Address/City; mapping translates the names of the native XML to those paths.
var mapping = {};

function GinisFields() {
    var all = document.querySelectorAll('input[name], select[name], textarea[name]');
    var fields = [];
    for (var i = 0; i < all.length; i++) {
        if (!/^(file|button|submit|reset)$/.test(all[i].type)) {
            fields.push(all[i]);
        }
    }
    return fields;
}

function GinisFieldValue(field) {
    return field.type === 'checkbox' ? String(field.checked) : field.value;
}

// The path of a field: its name, or the path the mapping gives for it when translate is set.
function GinisPath(name, translate) {
    return translate && mapping[name] ? mapping[name] : name;
}

// The form's XML: the template (when one was put in) or a new document, filled from the fields.
function GinisSaveXml(template, translate) {
    var doc = template.charAt(0) === '<'
        ? new DOMParser().parseFromString(template, 'text/xml')
        : document.implementation.createDocument(null, null, null);
    var fields = GinisFields();
    for (var i = 0; i < fields.length; i++) {
        var path = GinisPath(fields[i].name, translate);
        if (path.charAt(0) === '/') {
            GinisFindElement(doc, path, true).textContent = GinisFieldValue(fields[i]);
        }
    }
    return new XMLSerializer().serializeToString(doc);
}

// Fills the fields from a native XML: each element named in the mapping goes to the field of its path.
function GinisLoadNativeXml(xml) {
    var doc = new DOMParser().parseFromString(xml, 'text/xml');
    for (var name in mapping) {
        var found = doc.getElementsByTagNameNS('*', name);
        if (found.length > 0) {
            GinisSetFields(mapping[name], found[0].textContent);
        }
    }
}

function GinisReadFile(input, callback) {
    var reader = new FileReader();
    reader.onload = function () { callback(String(reader.result)); };
    reader.readAsText(input.files[0]);
}

function GinisDownload(xml, fileName) {
    var link = document.createElement('a');
    link.href = URL.createObjectURL(new Blob([xml], { type: 'application/xml' }));
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    document.body.removeChild(link);
}
