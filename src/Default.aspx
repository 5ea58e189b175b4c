<%@ Page Language="C#" Inherits="_Default" %>
<%@ Register TagPrefix="uc" TagName="ProfessionalItemRow" Src="~/Controls/ProfessionalItemRow_new.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Book a visit for your pet</title>
    <style>
        body { font-family: sans-serif; }
        .result td { vertical-align: top; padding: 4px 8px; }
        .photo { width: 64px; float: left; margin-right: 8px; }
        .time { display: block; }
        .dialog { position: fixed; top: 40px; left: 30%; width: 40%; background: #fff; border: 1px solid #888; padding: 12px; }
        .x { float: right; text-decoration: none; }
        .form label { display: block; margin: 4px 0; }
        .form input[type=radio] + label { display: inline; }
        .error { color: #b00; }
    </style>
    <script type="text/javascript">
        function BookTime(dialogId, appIdField, detailsId, detailsField, appId, details, userId) {
            document.getElementById(appIdField).value = appId;
            document.getElementById(detailsField).value = details;
            document.getElementById(detailsId).innerText = details;
            document.getElementById(dialogId).style.display = "block";
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h1>Book a visit for your pet</h1>
        <label>Reason for the visit
            <asp:DropDownList ID="DropDownReasons" runat="server" DataTextField="name" DataValueField="id" AutoPostBack="true" OnSelectedIndexChanged="DropDownReasons_SelectedIndexChanged" /></label>
        <asp:Repeater ID="RepeaterResults" runat="server">
            <ItemTemplate>
                <uc:ProfessionalItemRow ID="ProfessionalItemRow" runat="server" MarkerIndex="<%# Container.ItemIndex %>" ReasonID="<%# ReasonID %>" />
            </ItemTemplate>
        </asp:Repeater>
    </form>
</body>
</html>
