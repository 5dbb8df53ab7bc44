<%@ WebService Language="C#" CodeBehind="WebService1.asmx.cs" Class="CysaNo.WebService1" %>
