/* mapping řádky*/
// Offers the form's XML, filled from the fields through mapping, as a file to download.
function SaveXmlAsFile(fileName) {
    GinisDownload(GinisSaveXml('templateSkXmlToReplace', true), fileName || 'form.xml');
}
