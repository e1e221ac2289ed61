<%@ WebService Language="C#" Class="Welbeza.ALServices.ALArtworkProducerWS" %>
