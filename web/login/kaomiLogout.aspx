<%@ Page Language="C#" MasterPageFile="~/masterpages/global.master" Inherits="FendetecLogout" AutoEventWireup="true" %>
