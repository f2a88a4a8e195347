/* mapping řádky*/
// Fills the fields from the native XML chosen in a file input, or from the native template without one.
function LoadXmlFromInput(input) {
    if (input && input.files && input.files.length > 0) {
        ReadFileAsText(input, LoadNativeXmlToFields);
    } else {
        LoadNativeXmlToFields('templateNativeXmlToReplace');
    }
}
