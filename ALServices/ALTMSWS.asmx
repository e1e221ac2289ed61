<%@ WebService Language="C#" Class="Welbeza.ALServices.ALTMSWS" %>
