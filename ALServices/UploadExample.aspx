<%@ Page Language="C#" %>
<%@ Register TagPrefix="AL" Namespace="Welbeza.CustomControls" Assembly="Welbeza.CustomControls" %>
<%-- An example host of the upload control (002): two file inputs (the second for text files only), saved into
     /var/lib/welbeza/Uploads. The form posts with ?UploadID=<n>, which ProgressModule (web.config) streams while
     ALProgressBar.aspx?ProgressID=<n> shows it. --%>
<script runat="server">
    private const string TargetFolder = "/var/lib/welbeza/Uploads";

    protected void Page_Init(object sender, EventArgs e)
    {
        System.IO.Directory.CreateDirectory(TargetFolder);
        Upload1.TargetFilePath[0] = TargetFolder;
        Upload1.AllowedExtensions[1] = "txt";
        // The control's texts, which it otherwise reads from App_GlobalResources (this application has none)
        Upload1.ErrorMessage[0] = Upload1.ErrorMessage[1] = "Please select a file to upload.";
    }

    protected void Upload1_UploadEvent(object sender, EventArgs e)
    {
        foreach (System.Collections.DictionaryEntry objSaved in Upload1.SavedFileNames)
        {
            litSaved.Text += "<li>" + HttpUtility.HtmlEncode(objSaved.Value.ToString()) + "</li>";
        }
    }
</script>
<html>
<head><title>Upload example</title></head>
<body>
  <form id="form1" runat="server">
    <AL:ALUpload ID="Upload1" runat="server" TenantName="SampleTenant" InitialFileInputsCount="2" Heading="Upload two files"
                 UploadButtonText="Upload" UploadButtonToottip="Upload the files"
                 OnUploadEvent="Upload1_UploadEvent" />
    <ul id="Saved"><asp:Literal ID="litSaved" runat="server" /></ul>
  </form>
</body>
</html>
