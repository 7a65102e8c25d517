<%@ Application Codebehind="Global.asax.cs" Inherits="Ralvivia.PEXIP.Api.WebApiApplication" Language="C#" %>
