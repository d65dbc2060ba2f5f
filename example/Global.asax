<%@ Application Inherits="Lannera.Afx.Example.Global" Language="C#" %>
