<%@ Page Language="C#" Inherits="DocumentsCorePackServer.DocumentSummary.DocumentSummary" %>
<%@ Register Assembly="Infragistics.WebUI.UltraWebNavigator" Namespace="Infragistics.WebUI.UltraWebNavigator" TagPrefix="ignav" %>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>Document Summary</title>
    <style type="text/css">
        body { margin: 0; font-family: Segoe UI, Tahoma, Arial; font-size: 12px; }
        a { color: black; }
        .igtSelected { background-color: #c6dff9; }
    </style>
    <script type="text/javascript">
        <%# SetInputVars() %>
        var alvoria_orgName = '<%# UniqueOrganizationName %>';
        // the tree node the menu was opened on
        var alvoria_menuNode = null;

        // the node (the element holding the DataKey) the element is in
        function alvoria_node(element) {
            while (element != null && !(element.getAttribute && element.getAttribute('data-key') != null)) element = element.parentNode;
            return element;
        }

        // the right-click menu on a node: "open" for a record, expand and collapse where the node has children
        function alvoria_showMenu(e) {
            alvoria_menuNode = alvoria_node(e.target);
            if (alvoria_menuNode == null) return true;
            var key = alvoria_menuNode.getAttribute('data-key').split('|');
            var menu = document.getElementById('uwmRightClickMenu');
            for (var i = 0; i < menu.children.length; i++) {
                var item = menu.children[i];
                var enabled = item.getAttribute('data-tag') == 'open' ? key[0] == 'datanode'
                    : key[key.length - 1] == 'expandable' || document.getElementById(alvoria_menuNode.id + '_c') != null;
                item.setAttribute('data-enabled', enabled);
                item.style.color = enabled ? '' : 'gray';
            }
            menu.style.left = e.pageX + 'px';
            menu.style.top = e.pageY + 'px';
            menu.style.display = '';
            return false;
        }

        // the record's form (the address in the DataKey), or the node opened or closed as its expander does
        function alvoria_menuClick(e) {
            var item = e.target;
            while (item.getAttribute('data-tag') == null) item = item.parentNode;
            if (item.getAttribute('data-enabled') != 'true') return;
            var key = alvoria_menuNode.getAttribute('data-key').split('|');
            var children = document.getElementById(alvoria_menuNode.id + '_c');
            var open = children != null && children.style.display != 'none';
            var expander = document.getElementById(alvoria_menuNode.id + '_x');
            switch (item.getAttribute('data-tag')) {
                case 'open':
                    if (alvoria_isPolaris) top.location.href = key[3]; else window.open(key[3]);
                    break;
                case 'expand':
                    if (!open && expander != null) expander.click();
                    break;
                case 'collapse':
                    if (open) expander.click();
                    break;
            }
        }

        window.onload = function () {
            document.getElementById('uwmRightClickMenu').onclick = alvoria_menuClick;
            document.onclick = function () { document.getElementById('uwmRightClickMenu').style.display = 'none'; };
            // the name of the record, where the CRM form around this page tells it
            try { document.getElementById('lbName').textContent = parent.Xrm.Page.data.entity.getPrimaryAttributeValue(); } catch (e) { }
        };
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <table style="width: 100%; height: 100%" cellpadding="4" cellspacing="0">
            <tr style="height: 24px">
                <td colspan="2" style="border-bottom: 1px solid #a5acb5">
                    <asp:Label ID="lbDocsOf" runat="server" /><asp:Label ID="lbName" runat="server" Font-Bold="true" />
                </td>
            </tr>
            <tr>
                <td style="width: 30%; vertical-align: top; border-right: 1px solid #a5acb5">
                    <asp:CheckBox ID="cbxShowEmpty" runat="server" AutoPostBack="true" OnCheckedChanged="cbxShowEmpty_CheckedChanged" />
                    <asp:ImageButton ID="ibtnRefresh" runat="server" ImageUrl="refresh.gif" Width="16" Height="16" OnClick="ibtnRefresh_Click" />
                    <div id="treeDiv" runat="server" oncontextmenu="return alvoria_showMenu(event)" style="margin-top: 6px">
                        <ignav:UltraWebTree ID="relationsTree" runat="server" OnDemandLoad="relationsTree_DemandLoad" />
                    </div>
                    <ignav:UltraWebMenu ID="uwmRightClickMenu" runat="server" />
                </td>
                <td style="vertical-align: top">
                    <iframe name="docFrame" id="docFrame" src="CenterText.aspx" style="width: 100%; height: 100%; border: 0"></iframe>
                </td>
            </tr>
        </table>
    </form>
</body>
</html>
