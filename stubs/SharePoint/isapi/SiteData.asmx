<%@ WebService Language="C#" Class="Microsoft.SharePoint.SoapServer.SiteData, Microsoft.SharePoint" %>
