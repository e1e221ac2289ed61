<%@ WebService Language="C#" Class="Welbeza.ALServices.ALMTOMService" %>
