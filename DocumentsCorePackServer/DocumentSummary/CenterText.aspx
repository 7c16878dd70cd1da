<%@ Page Language="C#" Inherits="DocumentsCorePackServer.DocumentSummary.CenterText" %>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <div style="text-align: center; margin-top: 20%; font-family: Segoe UI, Tahoma, Arial; font-size: 12px">
            <asp:Label ID="lbMessage" runat="server" />
        </div>
    </form>
</body>
</html>
