// The tenant's scripts for special characters (/<Tenant>/Common/JS/SpecialCharHandling.js).

// The text ALSpecialCharHandling.EncodeSpecialCharactersForJS made safe for a script string, as it was.
function DecodeSpecialCharactersForJS(Text)
{
    return Text.replace(/\$quot\$/g, "\"").replace(/\$backslashRN\$/g, "\r\n").replace(/\$backslashn\$/g, "\n")
               .replace(/\$backslash\$/g, "\\").replace(/\$#39\$/g, "'");
}

// True when no file chosen in the Count file inputs of the upload control ControlID (ids <ControlID>_FileID_<n>)
// has in its name a character that file names may not hold; otherwise alerts it.
function CheckSpecialCharacter(ControlID, Count)
{
    for (var i = 0; i < parseInt(Count, 10); i++)
    {
        var objInput = document.getElementById(ControlID + "_FileID_" + i);
        if (objInput == null || objInput.value == "")
            continue;
        var strName = objInput.value.substr(Math.max(objInput.value.lastIndexOf("\\"), objInput.value.lastIndexOf("/")) + 1);
        var arrFound = strName.match(/[<>:"|?*]/);
        if (arrFound != null)
        {
            alert("The file name " + strName + " may not contain the character " + arrFound[0]);
            return false;
        }
    }
    return true;
}
