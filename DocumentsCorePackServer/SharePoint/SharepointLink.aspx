<%@ Page Language="C#" codebehind="SharepointLink.aspx.cs" Inherits="DocumentsCorePackServer.SharePoint.SharepointLink"  %>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
