<%@ WebService Language="C#" Class="Welbeza.ALServices.InfrastructureService" %>
