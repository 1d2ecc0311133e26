<%@ Application Inherits="SimpleTaskManager.WebUI.MvcApplication" Language="C#" %>
