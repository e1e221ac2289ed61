<%@ WebService Language="C#" Class="Welbeza.ALServices.ALNotificationWS" %>
