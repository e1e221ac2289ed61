// The tenant's translation scripts (/<Tenant>/Common/JS/Localization.js).

// The text of the resource ResourceID, from the translation handler the page names in its hidden field
// JSTranslationHandlerURL (Localization.GenerateURLForJSTranslation); the ID itself when there is no answer.
function GetTranslatedString(ResourceID)
{
    var objField = document.getElementById("JSTranslationHandlerURL");
    if (objField != null)
    {
        try
        {
            var objRequest = new XMLHttpRequest();
            objRequest.open("GET", objField.value + "&ResourceID=" + encodeURIComponent(ResourceID), false);
            objRequest.send(null);
            if (objRequest.status == 200 && objRequest.responseText != "")
                return objRequest.responseText;
        }
        catch (e)
        {
        }
    }
    return ResourceID;
}

function ShowAlert(ResourceID)
{
    alert(GetTranslatedString(ResourceID));
}
