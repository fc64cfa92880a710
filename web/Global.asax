<%@ Application Inherits="Fendetec.GlobalApplication" Language="C#" %>
