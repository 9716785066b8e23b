<%@ Page Language="C#" Inherits="ws.velbeto.com.help" %>
<!DOCTYPE html>
<html>
<head><title>wsProviderProxy help</title></head>
<body>
<h1>Provider API</h1>
<ul>
<li>POST /<span id="l1" runat="server"></span>/report/{shortId}/{to}/{orig}/{actor}/{transaction}: delivery report</li>
<li>POST /<span id="l2" runat="server"></span>/deliver/{shortId}/{from}/{to}/{actor}/{transaction}: inbound SMS</li>
<li>POST /<span id="l3" runat="server"></span>/deliver: inbound SMS to e-mail</li>
</ul>
</body>
</html>
