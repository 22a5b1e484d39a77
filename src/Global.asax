<%@ Application Codebehind="Global.asax.cs" Inherits="CalendarioReservas.MvcApplication" Language="C#" %>
