<%@ Page Language="C#" Inherits="ws.velbeto.com.readlog" %>
