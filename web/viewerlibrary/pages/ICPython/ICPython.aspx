<%@ Page Language="C#" MasterPageFile="~/masterpages/defaultviewer.master" Inherits="ICPython" AutoEventWireup="true" %>
<%-- The image compare of two PDF versions: page methods (POST ICPython.aspx/<Method> with JSON). --%>
<asp:Content ContentPlaceHolderID="PageContent" runat="server"></asp:Content>
