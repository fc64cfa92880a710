<%@ Page Language="C#" Inherits="resolve" AutoEventWireup="true" %>
