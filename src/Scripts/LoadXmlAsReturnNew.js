// The XML last loaded; saving without a template fills the fields back into it.
var loadedXml = null;

// Fills the form's fields from an XML string: each field takes the value of the element at its path.
function LoadXmlAsReturnNew(xml) {
    loadedXml = xml;
    var doc = new DOMParser().parseFromString(xml, 'text/xml');
    var fields = document.querySelectorAll('[name]');
    for (var i = 0; i < fields.length; i++) {
        var name = fields[i].getAttribute('name');
        var path = typeof mapping !== 'undefined' && mapping[name] ? mapping[name] : name;
        var element = path.charAt(0) === '/' ? FindElementAtPath(doc, path, false) : null;
        if (element) {
            SetFieldValues(name, element.textContent);
        }
    }
}

// The element at a path such as /Form/Item[2]/Name, matched by local names; created when create is set.
function FindElementAtPath(doc, path, create) {
    var steps = path.split('/').filter(function (step) { return step.length > 0; });
    var node = doc;
    for (var s = 0; s < steps.length && node; s++) {
        var match = /^([^\[]+)(?:\[(\d+)\])?$/.exec(steps[s]);
        var wanted = match[2] ? parseInt(match[2], 10) : 1;
        var next = null;
        for (var child = node.firstChild, seen = 0; child; child = child.nextSibling) {
            if (child.nodeType === 1 && child.localName === match[1] && ++seen === wanted) {
                next = child;
                break;
            }
        }
        if (!next && create) {
            var namespace = node.nodeType === 1 ? node.namespaceURI : null;
            next = node.appendChild((node.ownerDocument || node).createElementNS(namespace, match[1]));
        }
        node = next;
    }
    return node;
}

function SetFieldValues(name, value) {
    var fields = document.querySelectorAll('[name="' + name + '"]');
    for (var i = 0; i < fields.length; i++) {
        var field = fields[i];
        if (field.type === 'checkbox') {
            field.checked = value === 'true';
        } else if (/^(INPUT|SELECT|TEXTAREA)$/.test(field.tagName)) {
            field.value = value;
        } else {
            field.textContent = value;
        }
    }
}
