// Helpers shared by the form scripts. A form field's name is the path of the data element it edits,
// e.g. /Form/Address/City; mapping translates the names of the native XML to those paths.
var mapping = {};

function FormFields() {
    var all = document.querySelectorAll('input[name], select[name], textarea[name]');
    var fields = [];
    for (var i = 0; i < all.length; i++) {
        if (!/^(file|button|submit|reset)$/.test(all[i].type)) {
            fields.push(all[i]);
        }
    }
    return fields;
}

function FieldValue(field) {
    return field.type === 'checkbox' ? String(field.checked) : field.value;
}

// The path of a field: its name, or the path the mapping gives for it when translate is set.
function FieldPath(name, translate) {
    return translate && mapping[name] ? mapping[name] : name;
}

// The form's XML, filled from the fields: the template when one was put in, else the XML last loaded,
// else a new document.
function FillXmlFromFields(template, translate) {
    var xml = template.charAt(0) === '<' ? template : loadedXml;
    var doc = xml
        ? new DOMParser().parseFromString(xml, 'text/xml')
        : document.implementation.createDocument(null, null, null);
    var fields = FormFields();
    for (var i = 0; i < fields.length; i++) {
        var path = FieldPath(fields[i].name, translate);
        if (path.charAt(0) === '/') {
            FindElementAtPath(doc, path, true).textContent = FieldValue(fields[i]);
        }
    }
    return new XMLSerializer().serializeToString(doc);
}

// Fills the fields from a native XML: each element named in the mapping goes to the field of its path.
function LoadNativeXmlToFields(xml) {
    var doc = new DOMParser().parseFromString(xml, 'text/xml');
    for (var name in mapping) {
        var found = doc.getElementsByTagNameNS('*', name);
        if (found.length > 0) {
            SetFieldValues(mapping[name], found[0].textContent);
        }
    }
}

function ReadFileAsText(input, callback) {
    var reader = new FileReader();
    reader.onload = function () { callback(String(reader.result)); };
    reader.readAsText(input.files[0]);
}

function DownloadXml(xml, fileName) {
    var link = document.createElement('a');
    link.href = URL.createObjectURL(new Blob([xml], { type: 'application/xml' }));
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    document.body.removeChild(link);
}
