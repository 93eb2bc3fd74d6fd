<%@ Page Language="C#" Inherits="WebPartHostPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>List grid web part</title></head>
<body>
  <form id="form1" runat="server">
    <asp:PlaceHolder ID="WebPartZone" runat="server" />
    <asp:PlaceHolder ID="ToolPaneZone" runat="server" />
  </form>
</body>
</html>
