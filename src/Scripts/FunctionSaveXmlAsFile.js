/* mapping řádky*/
// Offers the form's XML, filled from the fields through mapping, as a file to download.
function SaveXmlAsFile(fileName) {
    DownloadXml(FillXmlFromFields('templateSkXmlToReplace', true), fileName || 'form.xml');
}
