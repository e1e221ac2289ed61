<%@ Page Language="C#" EnableViewState="false" %>
<%@ Import Namespace="UploadComponent" %>
<%-- ALUpload's progress window: the upload ALProgressBar.aspx?ProgressID=<n> names, as ProgressModule streams it,
     shown again every second until it is finished. --%>
<script runat="server">
    protected Progress objProgress;

    protected void Page_Load(object sender, EventArgs e)
    {
        int iProgressID;
        int.TryParse(Request.QueryString["ProgressID"], out iProgressID);
        objProgress = new Progress(iProgressID);
    }
</script>
<html>
<head>
  <title>Upload progress</title>
  <% if (!objProgress.Finished) { %><meta http-equiv="refresh" content="1" /><% } %>
</head>
<body>
<% if (!objProgress.Started) { %>
  <p>Waiting for the upload to start...</p>
<% } else { %>
  <div style="width: 100%; border: 1px solid #888;"><div style="width: <%= objProgress.PercentDone %>%; height: 16px; background: #36c;"></div></div>
  <p><span id="Percent"><%= objProgress.PercentDone %></span>% (<%= objProgress.BytesRead %> of <%= objProgress.BytesTotal %> bytes)<%= objProgress.Finished ? ", finished" : "" %></p>
  <p><%= HttpUtility.HtmlEncode(objProgress.Note) %></p>
<% } %>
</body>
</html>
