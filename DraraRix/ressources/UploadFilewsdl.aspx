<%@ Page Language="C#" ContentType="text/xml" %><%@ Import Namespace="System.Web.Services.Description" %><%
    // The service description of UploadFile.asmx, with the address it is served at.
    ServiceDescriptionReflector reflector = new ServiceDescriptionReflector();
    reflector.Reflect(typeof(MOSSUpload.UploadFile), Request.Url.GetLeftPart(UriPartial.Path).Replace("UploadFilewsdl.aspx", "UploadFile.asmx"));
    reflector.ServiceDescriptions[0].Write(Response.Output);
%>
