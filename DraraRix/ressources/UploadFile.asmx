<%@ WebService Language="C#" Class="MOSSUpload.UploadFile, MOSSUpload" %>
