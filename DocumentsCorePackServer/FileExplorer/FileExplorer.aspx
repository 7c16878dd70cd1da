<%@ Page Language="C#" Inherits="DocumentsCorePackServer.FileExplorer.FileExplorer" %>
