<%@ WebService Language="C#" Class="DCPSecurityService.Security" %>
