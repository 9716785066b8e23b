<%@ Page Language="C#" Inherits="ws.velbeto.com.notfound" %>
<!DOCTYPE html>
<html>
<head><title>Not found</title></head>
<body>
<form id="f1" runat="server"><asp:Literal ID="placeholder" runat="server" /></form>
</body>
</html>
