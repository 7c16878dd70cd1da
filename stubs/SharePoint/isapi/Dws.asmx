<%@ WebService Language="C#" Class="Microsoft.SharePoint.SoapServer.Dws, Microsoft.SharePoint" %>
