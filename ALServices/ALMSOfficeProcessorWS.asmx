<%@ WebService Language="C#" Class="Welbeza.MSOfficeProcessor.ALMSOfficeProcessorWS" %>
