<%@ Control Language="C#" Inherits="Controls_ProfessionalItemRow_new" %>
<%@ Register TagPrefix="uc" TagName="LoginRegister" Src="~/Controls/LoginRegister.ascx" %>
<%@ Register TagPrefix="uc" TagName="PopUpOfficeDescription" Src="~/Controls/PopUpOfficeDescription.ascx" %>
<table class="result"><tr>
    <td id="professionalMarker" runat="server" class="marker"><img id="ImageMarker" runat="server" alt="" /></td>
    <td id="professionalInfo" runat="server" class="info">
        <img id="professionalImage2" runat="server" src="~/ProfessionalImage.aspx" alt="" class="photo" />
        <b><asp:Literal ID="LiteralName" runat="server" /></b><br />
        <asp:Label ID="professionalDescription" runat="server" />
        <uc:PopUpOfficeDescription ID="popUp" runat="server" />
    </td>
    <asp:Repeater ID="RepeaterDays" runat="server" OnItemDataBound="RepeaterDays_ItemDataBound">
        <ItemTemplate>
            <td class="day"><b><%# ((ProfessionalDay)Container.DataItem).date.ToString("ddd, MMM dd") %></b>
                <asp:Repeater ID="RepeaterHours" runat="server">
                    <ItemTemplate>
                        <a href="javascript:void(0)" class="time" onclick='BookTime("<%# dialogBook.ClientID %>","<%# HiddenAppId.ClientID %>","<%# LiteralDetails.ClientID %>","<%# HiddenTextDetails.ClientID %>",<%# Eval("id") %>,"<%# Eval("start", "{0:hh:mmtt, dddd, MMMM dd, yyyy}") %>","<%# Userid %>")'>
                            <%# Eval("start", "{0:hh:mmtt}") %> <small><%# GetDuration((int)((AvailableTime)Container.DataItem).finish.Subtract(((AvailableTime)Container.DataItem).start).TotalMinutes) %></small></a>
                    </ItemTemplate>
                </asp:Repeater>
            </td>
        </ItemTemplate>
    </asp:Repeater>
    <td id="TDEmpty" runat="server" visible="false" class="empty">No free times in the coming days.</td>
</tr></table>
<div id="dialogBook" runat="server" class="dialog" style="display:none">
    <a href="javascript:void(0)" class="x" onclick="this.parentNode.style.display='none'">&times;</a>
    <asp:UpdatePanel ID="UpdatePanelBooking" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <h3 id="LabelBookingTitle" runat="server">Book an appointment</h3>
            <img id="professionalImage" runat="server" src="~/ProfessionalImage.aspx" alt="" class="photo" />
            <p><%= ReasonName %>: <span id="LiteralDetails" runat="server"></span></p>
            <asp:HiddenField ID="HiddenAppId" runat="server" />
            <asp:HiddenField ID="HiddenTextDetails" runat="server" />
            <uc:LoginRegister ID="PanelLoginRegister" runat="server" OnLoggedOn="LoginRegister_LoggedOn" />
            <asp:Panel ID="PanelLoggedOn" runat="server" CssClass="form">
                <label>Pet name <asp:TextBox ID="petNameTxtBox" runat="server" />
                    <asp:DropDownList ID="ddlpetnames" runat="server" DataTextField="petname" DataValueField="id" AutoPostBack="true" OnSelectedIndexChanged="ddlpet_names_selectindexchanged" /></label>
                <div id="petTypePanel" runat="server">
                    <label>Pet type <asp:DropDownList ID="petTypeDropDown" runat="server" DataTextField="name" DataValueField="id" AutoPostBack="true" OnSelectedIndexChanged="petTypeDropDown_OnSelectedIndexChanged" /></label>
                    <label>Breed <asp:DropDownList ID="breedDropDown" runat="server" DataTextField="name" DataValueField="id" /></label>
                    <label>Gender <asp:DropDownList ID="petGenderDropDown" runat="server"><asp:ListItem>Male</asp:ListItem><asp:ListItem>Female</asp:ListItem></asp:DropDownList></label>
                    <label>Weight <asp:TextBox ID="petWeightTxtBox" runat="server" /></label>
                    <label>Date of birth <asp:TextBox ID="dobTxtBox" runat="server" /></label>
                    <asp:RadioButton ID="rdb_newclient" runat="server" GroupName="client" Text="New customer" Checked="true" />
                    <asp:RadioButton ID="rdb_oldclient" runat="server" GroupName="client" Text="Visited before" />
                </div>
                <div id="petSpecialInstructionsPanel" runat="server">
                    <label>Special instructions <asp:TextBox ID="specialInstructionsTxtBox" runat="server" TextMode="MultiLine" /></label>
                </div>
                <asp:ImageButton ID="LinkConfirm" runat="server" ImageUrl="~/images/confirm.svg" AlternateText="Confirm" OnClick="LinkConfirm_Click" />
                <asp:Label ID="LabelBookMsg" runat="server" CssClass="error" />
            </asp:Panel>
            <asp:ImageButton ID="LinkClose" runat="server" ImageUrl="~/images/close.svg" AlternateText="Close" Visible="false" />
        </ContentTemplate>
    </asp:UpdatePanel>
</div>
