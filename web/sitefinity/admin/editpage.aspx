<%@ Page Language="C#" Inherits="Telerik.Cms.Web.EditPage" %>
