<%@ Application Language="C#" Inherits="WebAppModern.Global" %>
