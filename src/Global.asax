<%@ Application Codebehind="Global.asax.cs" Inherits="ElbeVel.Web.MvcApplication" Language="C#" %>
