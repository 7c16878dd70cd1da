<%@ Page Language="C#" ContentType="text/xml" %><% string asmx = Request.Url.GetLeftPart(UriPartial.Path).Replace("UploadFiledisco.aspx", "UploadFile.asmx"); %><?xml version="1.0" encoding="utf-8"?>
<discovery xmlns="http://schemas.xmlsoap.org/disco/">
  <contractRef ref="<%= asmx.Replace("UploadFile.asmx", "UploadFilewsdl.aspx") %>" docRef="<%= asmx %>" xmlns="http://schemas.xmlsoap.org/disco/scl/" />
  <soap address="<%= asmx %>" xmlns:q1="http://sharepoint.microsoft.com/samples/" binding="q1:UploadFileSoap" xmlns="http://schemas.xmlsoap.org/disco/soap/" />
</discovery>
