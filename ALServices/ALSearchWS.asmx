<%@ WebService Language="C#" Class="Welbeza.ALServices.Search" %>
