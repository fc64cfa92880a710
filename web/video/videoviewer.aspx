<%@ Page Language="C#" MasterPageFile="~/masterpages/defaultempty.master" Inherits="videoviewer" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="PageContent" runat="server">
    <video id="videoplayer" controls="controls" width="640" data-filevid="<%: filevid %>" data-kid="<%: sessionid %>">
        <source src="<%: VideoSource %>" type="video/mp4" />
    </video>
</asp:Content>
