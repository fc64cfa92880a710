<%@ Page Language="C#" Inherits="SavePdfUtil" AutoEventWireup="true" %>
<!DOCTYPE html>
<html>
<head><title>PDF</title></head>
<body>
    <input type="hidden" id="FileBase64" value="<%= FileBase64 %>" />
    <input type="hidden" id="FileVersionID" value="<%: FileVersionID %>" />
    <input type="hidden" id="CompanyID" value="<%: CompanyID %>" />
    <input type="hidden" id="SessionID" value="<%: SessionID %>" />
</body>
</html>
