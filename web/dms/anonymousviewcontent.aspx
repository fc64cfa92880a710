<%@ Page Language="C#" Inherits="ManageArtworkViewContent" AutoEventWireup="true" %>
