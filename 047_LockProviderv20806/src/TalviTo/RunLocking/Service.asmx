<%@ WebService Language="C#" CodeBehind="Service.asmx.cs" Class="TalviTo.RunLocking.LockProvider" %>
