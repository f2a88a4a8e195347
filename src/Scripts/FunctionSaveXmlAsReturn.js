/* mapping řádky*/
// The form's XML as a string: the template filled from the fields by their paths.
function SaveXmlAsReturn() {
    return FillXmlFromFields('templateSkXmlToReplace', false);
}
