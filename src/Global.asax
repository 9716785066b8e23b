<%@ Application Inherits="ws.velbeto.com.Global" Language="C#" %>
