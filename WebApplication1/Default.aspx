<%@ Page Title="Home" Language="C#" MasterPageFile="~/Site.Master" Inherits="WebApplication1._Default" %>
<%@ Register Assembly="BindExtenderWebControl" Namespace="BindExtenderWebControl" TagPrefix="prefix" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <p>ID: <asp:TextBox ID="txtID" runat="server" /></p>
    <p>Name: <asp:TextBox ID="txtName" runat="server" /></p>
    <asp:Button ID="btnCreateObject" runat="server" Text="Create Object" OnClick="btnCreateObject_Click" />
    <prefix:BindExtender ID="BindExtender1" runat="server">
        <prefix:BindProperty ControlId="txtID" BindToProperty="Text" SourceMember="UserID" />
        <prefix:BindProperty ControlId="txtName" BindToProperty="Text" SourceMember="UserName" />
    </prefix:BindExtender>
</asp:Content>
