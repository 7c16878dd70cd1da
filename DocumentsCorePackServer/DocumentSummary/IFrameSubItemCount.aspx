<%@ Page Language="C#" Inherits="DocumentsCorePackServer.DocumentSummary.IFrameSubItemCount" %>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
