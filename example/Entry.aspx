<%@ Page Language="C#" CodeFile="Entry.aspx.cs" Inherits="EntryPage" %>
<%@ Register TagPrefix="ex" TagName="ItemNote" Src="~/ItemNote.ascx" %>
<html>
<head runat="server"><title>Item</title></head>
<body>
<form runat="server">
    <aln:CTitleLabel ID="title" runat="server" Text="Item" />
    <aln:CLabel ID="row_guid" runat="server" />
    <asp:Label ID="lbl_msg" runat="server" />
    <table>
        <tr><td>Name</td><td><aln:CTextBox ID="item_name" runat="server" /></td></tr>
        <tr><td>Price</td><td><aln:CNumericBox ID="price" runat="server" no_of_decimal="2" /></td></tr>
        <tr><td>Due on</td><td><aln:CDatePicker ID="due_on" runat="server" /> <aln:CCalendarCtl ID="cal" runat="server" TextBoxName="due_on" AnchorName="cal_anchor" CalendarId="cal1" ButtonName="btn_cal" ButtonText="..." JavaScriptFolder="js/" /></td></tr>
        <tr><td>Due time</td><td><aln:CTimePicker ID="due_time" runat="server" /></td></tr>
        <tr><td>Start</td><td><aln:CDateControl ID="start_on" runat="server" /></td></tr>
        <tr><td>Category</td><td><aln:CDropDownList ID="category" runat="server"><asp:ListItem Value="A" /><asp:ListItem Value="B" /></aln:CDropDownList></td></tr>
        <tr><td>Priority</td><td><aln:CDropDownList2 ID="priority" runat="server"><asp:ListItem Value="1" Text="Low" /><asp:ListItem Value="2" Text="High" /></aln:CDropDownList2></td></tr>
        <tr><td>Operator</td><td><aln:COperatorDropDownList ID="op" runat="server" /></td></tr>
        <tr><td>Unit</td><td><aln:CListBox ID="lst_unit" runat="server"><asp:ListItem Value="kg" /><asp:ListItem Value="pcs" /></aln:CListBox></td></tr>
        <tr><td>Tags</td><td><aln:CCheckBoxList ID="tags" runat="server"><asp:ListItem Value="x" /><asp:ListItem Value="y" /><asp:ListItem Value="z" /></aln:CCheckBoxList></td></tr>
        <tr><td>Size</td><td><aln:CRadioButtonList ID="size" runat="server"><asp:ListItem Value="S" /><asp:ListItem Value="L" /></aln:CRadioButtonList></td></tr>
        <tr><td>Urgent</td><td><aln:CYesNoRadioButtonList ID="urgent" runat="server" /></td></tr>
        <tr><td>Output</td><td><aln:COutputFormatRadioButtonList ID="output_fmt" runat="server" /></td></tr>
        <tr><td>Color</td><td><asp:TextBox ID="color" runat="server" /> <aln:CColorPickerCtl ID="picker" runat="server" TextBoxClientID="color" AnchorName="color_anchor" ButtonName="btn_color" ButtonText="Pick" JavaScriptFolder="js/" /></td></tr>
        <tr><td>Active</td><td><asp:CheckBox ID="is_active" runat="server" /></td></tr>
        <tr><td>Photo</td><td><aln:CImage ID="photo" runat="server" /> <aln:CPopupButtonCtl ID="popup" runat="server" AnchorName="popup_anchor" PopupName="list_popup" ButtonName="btn_popup" ButtonText="List" TargetUrl="List.aspx" JavaScriptFolder="js/" /></td></tr>
        <tr><td>Units</td><td><aln:CListBox ID="lst_from" runat="server" SelectionMode="Multiple"><asp:ListItem Value="kg" /><asp:ListItem Value="pcs" /><asp:ListItem Value="box" /></aln:CListBox>
            <asp:Button ID="btn_all" runat="server" Text="&gt;&gt;" /><asp:Button ID="btn_one" runat="server" Text="&gt;" />
            <asp:Button ID="btn_back" runat="server" Text="&lt;" /><asp:Button ID="btn_none" runat="server" Text="&lt;&lt;" />
            <aln:CListBox ID="lst_to" runat="server" SelectionMode="Multiple" /></td></tr>
    </table>
    <ex:ItemNote ID="item_note" runat="server" />
    <asp:Button ID="save" runat="server" Text="Save" />
    <asp:Button ID="delete" runat="server" Text="Delete" />
    <asp:Button ID="cancel" runat="server" Text="Cancel" />
    <aln:CImageButton ID="btn_refresh" runat="server" ImageUrl="~/images/unknown.png" AlternateText="Refresh" />
</form>
</body>
</html>
