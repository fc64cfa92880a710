<%@ Page Language="C#" MasterPageFile="~/masterpages/default.master" Inherits="viewerAnnotations" AutoEventWireup="true" %>
<%-- The viewer's annotations: page methods (POST viewerAnnotations.aspx/<Method> with JSON) list, save and delete them and
     burn them into a PDF; a GET with kid, companyid, tempdestid and filename downloads that PDF. --%>
<asp:Content ContentPlaceHolderID="PageContent" runat="server"></asp:Content>
