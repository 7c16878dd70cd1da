<%@ Page Language="C#" %>
<html>
<head>
    <title>Error</title>
</head>
<body>
    <h3>Error <%= HttpUtility.HtmlEncode(Request.QueryString["errnum"]) %></h3>
    <p><%= HttpUtility.HtmlEncode(Request.QueryString["desc"]) %></p>
</body>
</html>
