<%@ Page Language="C#" MasterPageFile="~/masterpages/defaultempty.master" Inherits="dms_filemanager_file_getthumbb" AutoEventWireup="true" %>
