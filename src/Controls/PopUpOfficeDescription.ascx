<%@ Control Language="C#" Inherits="Controls_PopUpOfficeDescription" %>
