<%@ Page Language="C#" Inherits="DocumentsCorePackServer.FileExplorer.ShowFX" %>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>File Explorer</title>
    <script type="text/javascript">
        <%# AccessibleCrmServerName() %>
        <%# GetIframeSrc() %>
        <%# SetVars() %>
        // the record's root folder again
        function fxHome() { document.getElementById('fxIFrame').src = iframeSrc; }
        // the folder shown, in a window of its own (Explorer); files are uploaded by dropping them there
        function fxOpenInExplorer() { window.open(document.getElementById('fxIFrame').src); }
    </script>
</head>
<body style="margin: 0; font-family: Segoe UI, Tahoma, Arial; font-size: 12px">
    <form id="form1" runat="server">
        <table style="width: 100%; height: 100%" cellpadding="2" cellspacing="0">
            <tr style="height: 22px">
                <td style="white-space: nowrap; width: 1%">
                    <a href="javascript:fxHome()"><asp:Image ID="Image1" runat="server" ImageUrl="/WebResources/alvoria_dcp_icon_folder16x16" />
                    <asp:Label ID="lblHome" runat="server" /></a>
                </td>
                <td style="white-space: nowrap; width: 1%">
                    <a href="javascript:fxOpenInExplorer()"><asp:Image ID="Image2" runat="server" ImageUrl="/WebResources/alvoria_dcp_icon_folder16x16" />
                    <asp:Label ID="lblOpen" runat="server" /></a>
                </td>
                <td id="uploadDocumentTd" runat="server" style="white-space: nowrap;">
                    <a href="javascript:fxOpenInExplorer()"><asp:Image ID="Image3" runat="server" ImageUrl="/WebResources/alvoria_dcp_icon_folder16x16" />
                    <asp:Label ID="lblUpload" runat="server" /></a>
                </td>
            </tr>
            <tr>
                <td colspan="3">
                    <iframe id="fxIFrame" runat="server" style="width: 100%; height: 100%; border: 0"></iframe>
                </td>
            </tr>
        </table>
    </form>
</body>
</html>
