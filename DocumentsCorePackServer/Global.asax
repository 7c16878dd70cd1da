<%@ Application Language="C#" Inherits="DocumentsCorePackServer.Global" %>
