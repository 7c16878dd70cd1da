<%@ Page Language="C#" Inherits="PerDeviceBootStrap" %>
<html>
<head>
    <title></title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
    </form>
    <script type="text/javascript">
        // The name of this device: the computer's name where the browser tells it, else a name made
        // once and kept by the browser.
        function deviceName() {
            try { return new ActiveXObject('WScript.Network').ComputerName; } catch (e) { }
            var name = window.localStorage.getItem('alvoria_deviceName');
            if (!name) {
                name = 'device-' + Math.random().toString(36).substring(2);
                window.localStorage.setItem('alvoria_deviceName', name);
            }
            return name;
        }
        // back to the page that sent the user here
        function back() { window.location.href = '<%# GetRedirectUrl() %>'; }
        PageMethods.ParseDeviceName(deviceName(), back, back);
    </script>
</body>
</html>
