<%@ Application Codebehind="Global.asax.cs" Inherits="DRAMELIA.MvcApplication" Language="C#" %>
