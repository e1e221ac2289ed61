using System.Web.UI;

// ALUpload's script, served through WebResource.axd (Page.ClientScript.GetWebResourceUrl).
[assembly: WebResource("Welbeza.CustomControls.UploadComponent.js", "text/javascript")]
