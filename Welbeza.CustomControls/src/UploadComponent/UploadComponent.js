// ALUpload's checks of its file inputs, called from the script the control writes.

// True when the file input with id InputID has a file chosen.
function ValidateFileMandatory(InputID)
{
    var objInput = document.getElementById(InputID);
    return objInput != null && objInput.value != "";
}

// True when the file chosen in InputID (if any) ends with one of Extensions ("jpg,.png;gif": commas or semicolons,
// dot optional; empty allows all). Otherwise alerts ErrorMessage (encoded for JS), or a message naming FileLabel.
function AllowedExtensions(InputID, Extensions, ErrorMessage, FileLabel)
{
    var objInput = document.getElementById(InputID);
    if (objInput == null || objInput.value == "" || Extensions == "" || Extensions == "null")
        return true;
    var strName = objInput.value.toLowerCase();
    var arrExtensions = Extensions.toLowerCase().split(/[,;]/);
    for (var i = 0; i < arrExtensions.length; i++)
    {
        var strExtension = arrExtensions[i].replace(/^\s*\.?/, ".").replace(/\s+$/, "");
        if (strExtension != "." && strName.length >= strExtension.length && strName.substr(strName.length - strExtension.length) == strExtension)
            return true;
    }
    if (ErrorMessage != "")
        alert(DecodeSpecialCharactersForJS(ErrorMessage));
    else
        alert(FileLabel + ": only files of type " + Extensions + " can be uploaded.");
    return false;
}
