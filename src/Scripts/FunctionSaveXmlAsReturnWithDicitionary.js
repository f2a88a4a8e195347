/* mapping řádky*/
// The form's XML as a string: the template filled from the fields, names translated through mapping.
function SaveXmlAsReturn() {
    return FillXmlFromFields('templateSkXmlToReplace', true);
}
