<%@ Page Language="C#" Inherits="ProfessionalImage" %>
