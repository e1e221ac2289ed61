<%@ WebService Language="C#" Class="Welbeza.ALServices.Utility" %>
