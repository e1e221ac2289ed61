<%@ WebService Language="C#" Class="Welbeza.ALServices.ALDAMWS" %>
