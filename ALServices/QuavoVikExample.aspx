<%@ Page Language="C#" %>
<%@ Register TagPrefix="AL" Namespace="Welbeza.CustomControls" Assembly="QuavoVik" %>
<%-- An example host of the QuavoVik control (006): the Flash review player of a discussion,
     ?DiscussionID=<topic id>&UserID=<user id>&SessionID=<session id>. The movie then calls 006's RemoteService through
     the AMF gateway (see the README). --%>
<script runat="server">
    protected void Page_Init(object sender, EventArgs e)
    {
        Viewer1.DiscussionId = Convert.ToUInt64(Request.QueryString["DiscussionID"]);
        Viewer1.UserID = Request.QueryString["UserID"];
        Viewer1.SessionID = Request.QueryString["SessionID"];
    }
</script>
<html>
<head><title>Review</title></head>
<body>
  <form id="form1" runat="server">
    <AL:QuavoVik ID="Viewer1" runat="server" TenantName="SampleTenant" Language="English" VideoOnly="false" Width="800" Height="600" />
  </form>
</body>
</html>
