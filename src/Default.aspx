<%@ Page Language="C#" Inherits="ws.velbeto.com._default" %>
<!DOCTYPE html>
<html>
<head><title>wsProviderProxy</title></head>
<body>
<h1>wsProviderProxy</h1>
<p>SMS provider proxy of the messaging platform. See <a href="help">help</a>.</p>
</body>
</html>
