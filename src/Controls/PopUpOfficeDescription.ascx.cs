/// <summary>
///The office's description beside a search result; the row holds it and sets nothing on it.
///</summary>
public class Controls_PopUpOfficeDescription : global::System.Web.UI.UserControl {
}
