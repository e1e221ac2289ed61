<%@ WebService Language="C#" Class="Welbeza.ALServices.ProcessManagerService" %>
