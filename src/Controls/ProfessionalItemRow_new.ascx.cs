/*
 * Shows one professional's row in a search result list, with up to seven days of bookable time
 * slots, and runs the booking dialog for one slot, covering login, pet details and notices.
 * DataBind takes the row's ResultItem from the naming container, and BuildPage fills the day
 * repeater. That repeater's ItemDataBound handler filters each day's slots by the StartTime,
 * EndTime and StartDate window kept in ViewState. Page_Load fills the pet type and breed lists
 * once and shows either a free pet name box or the pets of the user held in the "petlog" session
 * value. LinkConfirm_Click books the slot whose id is in HiddenAppId and sends email and SMS
 * notices to the visitor, the professional and the owner address, while LoginRegister_LoggedOn
 * reopens the dialog by startup script after a login inside it.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


/// <summary>
///Controls_ProfessionalItemRow_new 的代码隐藏类
///</summary>
public class Controls_ProfessionalItemRow_new : global::System.Web.UI.UserControl {
    /// <summary>
    ///HiddenAppId 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.HiddenField HiddenAppId;
    
    /// <summary>
    ///HiddenTextDetails 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.HiddenField HiddenTextDetails;
    
    /// <summary>
    ///LabelBookingTitle 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl LabelBookingTitle;
    
    /// <summary>
    ///professionalImage 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlImage professionalImage;
    
    /// <summary>
    ///LiteralName 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Literal LiteralName;
    
    /// <summary>
    ///professionalDescription 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label professionalDescription;
    
    /// <summary>
    ///rdb_newclient 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.RadioButton rdb_newclient;
    
    /// <summary>
    ///rdb_oldclient 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.RadioButton rdb_oldclient;
    
    /// <summary>
    ///visited_before 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl visited_before;
    
    /// <summary>
    ///RepeaterFields 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Repeater RepeaterFields;
    
    /// <summary>
    ///LiteralDetails 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl LiteralDetails;
    
    /// <summary>
    ///PanelLoginRegister 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::Controls_LoginRegister PanelLoginRegister;
    
    /// <summary>
    ///petNameTxtBox 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox petNameTxtBox;

    /// <summary>
    ///ddlpetnames 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.DropDownList ddlpetnames;

    /// <summary>
    ///petWeightTxtBox 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox petWeightTxtBox;
    
    /// <summary>
    ///petTypeDropDown 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.DropDownList petTypeDropDown;
    
    /// <summary>
    ///petGenderDropDown 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.DropDownList petGenderDropDown;
    
    /// <summary>
    ///breedDropDown 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.DropDownList breedDropDown;
    
    /// <summary>
    ///temperamentTxtBox 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox temperamentTxtBox;
    
    /// <summary>
    ///dobTxtBox 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox dobTxtBox;
    
    /// <summary>
    ///petTypePanel 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl petTypePanel;
    
    /// <summary>
    ///specialInstructionsTxtBox 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox specialInstructionsTxtBox;
    
    /// <summary>
    ///petSpecialInstructionsPanel 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl petSpecialInstructionsPanel;
    
    /// <summary>
    ///ctrl_container 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl ctrl_container;
    
    /// <summary>
    ///LinkConfirm 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.ImageButton LinkConfirm;
    
    /// <summary>
    ///LinkClose 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.ImageButton LinkClose;
    
    /// <summary>
    ///LabelBookMsg 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label LabelBookMsg;
    
    /// <summary>
    ///PanelLoggedOn 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Panel PanelLoggedOn;
    
    /// <summary>
    ///UpdatePanelBooking 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.UpdatePanel UpdatePanelBooking;
    
    /// <summary>
    ///UpdateProgress1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.UpdateProgress UpdateProgress1;
    
    /// <summary>
    ///Img1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlImage Img1;
    
    /// <summary>
    ///dialogBook 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl dialogBook;
    
    /// <summary>
    ///ImageMarker 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlImage ImageMarker;
    
    /// <summary>
    ///professionalImage2 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlImage professionalImage2;
    
    /// <summary>
    ///professionalMarker 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlTableCell professionalMarker;
    
    /// <summary>
    ///popUp 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::Controls_PopUpOfficeDescription popUp;

    /// <summary>
    ///professionalInfo 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlTableCell professionalInfo;
    
    /// <summary>
    ///RepeaterDays 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Repeater RepeaterDays;
    
    /// <summary>
    ///TDEmpty 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlTableCell TDEmpty;
    
    /// <summary>
    ///Userid 属性。
    ///</summary>
    public string Userid {
        // Returns the "petlog" session value as text, or an empty string when no user is logged
        // on; the booking code parses this same value as an int user id.
        get {
            if (Session["petlog"] == null) return "";
            else return Session["petlog"].ToString();
         
        }
    }

    /// <summary>
    ///StartTime 属性。
    ///</summary>
    public DateTime StartTime {
        get {
            var time = (DateTime?)ViewState["startTime"];
            // With nothing stored, DateTime.Parse of a bare time yields today's date at that time
            // of day; the slot filter uses only its TimeOfDay part.
            return time == null ? DateTime.Parse("00:00 AM") : time.Value;
        }
        set {
            ViewState["startTime"] = value;
        }
    }

    /// <summary>
    ///EndTime 属性。
    ///</summary>
    public DateTime EndTime {
        get {
            DateTime? time = (DateTime?)ViewState["endTime"];
            // Default end of the daily window; as with StartTime, only its TimeOfDay is compared,
            // here against slot finish times.
            return time == null ? DateTime.Parse("23:59 PM") : time.Value;
        }
        set {
            ViewState["endTime"] = value;
        }
    }

    /// <summary>
    ///StartDate 属性。
    ///</summary>
    public DateTime StartDate {
        get {
            var time = (DateTime?)ViewState["startDate"];
            // Defaults to today at midnight, because the short date string drops the time before
            // it is parsed back. It is the first day of the search and also the lower bound on
            // slot start times.
            return time == null ? DateTime.Parse(DateTime.Now.ToShortDateString()) : time.Value;
        }
        set {
            ViewState["startDate"] = value;
        }
    }

    /// <summary>
    /// Id of the visit reason sent to BookAppointments; reads as 0 when never set.
    /// </summary>
    public int ReasonID {
        get {
            int? id = (int?)ViewState["ReasonID"];
            return id == null ? 0 : id.Value;
        }
        set {
            ViewState["ReasonID"] = value;
        }
    }

    /// <summary>
    /// Zero-based position of this row on the map; BuildPage turns it into a marker letter, so 0
    /// gives A.
    /// </summary>
    public int MarkerIndex {
        get {
            int? index = (int?)ViewState["MarkerIndex"];
            return index == null ? 0 : index.Value;
        }
        set {
            ViewState["MarkerIndex"] = value;
        }
    }

    /// <summary>
    /// When true, Page_Load hides the marker, the second image and the info cell to give a compact
    /// row.
    /// </summary>
    public bool SmallHeaders {
        get {
            bool? p = (bool?)ViewState["SmallHeaders"];
            return p == null ? false : p.Value;
        }
        set {
            ViewState["SmallHeaders"] = value;
        }
    }

    /// <summary>
    /// Queries a fresh data context on every read; First throws InvalidOperationException when no
    /// reason has the id ReasonID.
    /// </summary>
    public string ReasonName {
        get {
            using(PetDataContext dataContext = new PetDataContext()) {
                return dataContext.VisitReasons.First(vr => vr.id == ReasonID).name;
            }
        }
    }

    /// <summary>
    /// Weekdays left out of the calendar, kept in ViewState; reads as an empty array when never
    /// set, so callers never get null.
    /// </summary>
    public DayOfWeek[] SkipDays {
        get {
            return (DayOfWeek[])ViewState["SkipDays"] ?? new DayOfWeek[]{};
        }
        set {
            ViewState["SkipDays"] = value;
        }
    }

    /// <summary>
    /// Runs on every request before control events, so the lists and panels are ready by the time a
    /// click handler reads them.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e) {
        // Close posts back with the event argument RefreshCalendar instead of raising its own
        // click event, which leaves the page to act on that argument.
        LinkClose.OnClientClick = "javascript:__doPostBack('','RefreshCalendar');";
        // Panel visibility follows the session login state; OnPreRender sets it again once event
        // handlers such as a login have run.
        PanelLoginRegister.Visible = Session["petlog"] == null;
        PanelLoggedOn.Visible = Session["petlog"] != null;
        if (SmallHeaders) {
            ImageMarker.Visible = false;
            professionalImage2.Visible = false;
            professionalInfo.Visible = false;
            professionalMarker.Style.Add("display", "none");
        }
        else {
            ImageMarker.Visible = true;
            // The second image is shown only when its source differs from the bare image page
            // path, which BuildPage changes by appending the professional id.
            if (professionalImage2.Src != "~/ProfessionalImage.aspx") {
                professionalImage2.Visible = true;
            }
            professionalInfo.Visible = true;
        }

        // The lists are filled only while empty, because on postbacks they keep their items from
        // ViewState and, with them, the user's selection. Both binds share one data context, which
        // is disposed after them.
        if(petTypeDropDown.Items.Count <= 0) {
            PetDataContext dataContext = new PetDataContext();
            petTypeDropDown.DataSource = dataContext.PetTypes;
            petTypeDropDown.DataBind();
            breedDropDown.DataSource = dataContext.Breeds;
            breedDropDown.DataBind();
            dataContext.Dispose();
        }

        // Called last so that pet data can select values in the type and breed lists filled just
        // above.
        loadpetnames();
    }

    /// <summary>
    /// Anonymous visitors get the free text pet name box. A logged-on user gets a list of their own
    /// pets, filled once, and a pet's details are copied into the form. If the user has no pets,
    /// the text box is shown instead.
    /// </summary>
    private void loadpetnames() {
        if(Session["petlog"] == null) {
            petNameTxtBox.Visible = true;
            ddlpetnames.Visible = false;
        } else {
            petNameTxtBox.Visible = false;
            ddlpetnames.Visible = true;
            if(ddlpetnames.Items.Count <= 0) {
                PetDataContext pd = new PetDataContext();
                // Counting first means a user with no pets falls back to the text box rather than
                // getting an empty list.
                if(pd.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).Count() > 0) {
                    ddlpetnames.DataSource = (from p in pd.Pets
                                              where p.userid == int.Parse(Session["petlog"].ToString())
                                              select p);
                    ddlpetnames.DataBind();
                    // Fills the form from a stored pet so the fields are not blank before any
                    // choice is made in the list.
                    loadpetdata_firstrecord();
                } else {
                    ddlpetnames.Visible = false;
                    petNameTxtBox.Visible = true;
                }
                pd.Dispose();
            }
        }
    }

    /// <summary>
    /// Queries the user's pets again in its own data context and copies the first one into the
    /// form. Every field it fills is made read-only, so a stored pet is booked as saved.
    /// </summary>
    private void loadpetdata_firstrecord() {
        PetDataContext pd = new PetDataContext();
        if(pd.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).Count() > 0) {
            // First would throw on an empty result, which the Count check above rules out.
            Pet p1 = pd.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).First();
            if(p1 != null) {
                petNameTxtBox.Text = p1.petname;
                petNameTxtBox.ReadOnly = true;

                petWeightTxtBox.Text = p1.weight.ToString();
                petWeightTxtBox.ReadOnly = true;

                // dob is converted to its string form, parsed back and shown as a short date in
                // the server culture.
                dobTxtBox.Text = DateTime.Parse(p1.dob.ToString()).ToShortDateString();
                dobTxtBox.ReadOnly = true;

                // Selection needs the items bound in Page_Load. Each stored type, gender and breed
                // value must be among the list items, since FindByValue returns null for a value
                // that is missing.
                if(petTypeDropDown.Items.Count > 0) {
                    petTypeDropDown.ClearSelection();
                    petTypeDropDown.Items.FindByValue(p1.pettypeid.ToString()).Selected = true;
                    // Breed is disabled when the selected pet type's display text is exactly
                    // "Cat"; petTypeDropDown_OnSelectedIndexChanged applies the same rule.
                    breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat"; 

                    petGenderDropDown.ClearSelection();
                    petGenderDropDown.Items.FindByValue(p1.gender).Selected = true;

                    breedDropDown.ClearSelection();
                    breedDropDown.Items.FindByValue(p1.breedid.ToString()).Selected = true;
                } 
            }
        }
        pd.Dispose();
    }

    /// <summary>
    /// Same form fill as loadpetdata_firstrecord, but for the pet chosen in ddlpetnames, fetched
    /// through userprofileservice by the selected value; nothing changes when no pet comes back.
    /// </summary>
    private void loadpetdata() {
        userprofileservice userservice = new userprofileservice();
        Pet p = userservice.getpetbyid(ddlpetnames.SelectedValue);
        if(p != null) {
            petNameTxtBox.Text = p.petname;
            petNameTxtBox.ReadOnly = true;

            petWeightTxtBox.Text = p.weight.ToString();
            petWeightTxtBox.ReadOnly = true;

            dobTxtBox.Text = DateTime.Parse(p.dob.ToString()).ToShortDateString();
            dobTxtBox.ReadOnly = true;

            if(petTypeDropDown.Items.Count > 0) {
                petTypeDropDown.ClearSelection();
                petTypeDropDown.Items.FindByValue(p.pettypeid.ToString()).Selected = true;
                breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat"; 

                petGenderDropDown.ClearSelection();
                petGenderDropDown.Items.FindByValue(p.gender).Selected = true;

                breedDropDown.ClearSelection();
                breedDropDown.Items.FindByValue(p.breedid.ToString()).Selected = true;
            }
        }
    }
    
    /// <summary>
    /// Sets panel visibility again after event handlers have run, so a login during this request
    /// shows the booking panel in the same response.
    /// </summary>
    protected override void OnPreRender(EventArgs e) {
        PanelLoginRegister.Visible = Session["petlog"] == null;
        PanelLoggedOn.Visible = Session["petlog"] != null;

        base.OnPreRender(e);
    }

    /// <summary>
    /// The row's data item is read from the naming container, such as the repeater item holding
    /// this control. It is read before base.DataBind binds the markup expressions, and BuildPage
    /// then fills the controls from that same item.
    /// </summary>
    public override void DataBind() {
        ResultItem item = (ResultItem)DataBinder.Eval(NamingContainer, "DataItem");
        base.DataBind();
        this.BuildPage(item);
    }

    protected void BuildPage(ResultItem item) {
        using(PetDataContext dataContext = new PetDataContext()) {
            DateTime startSearchDate = StartDate;
            // The search window grows with the number of skipped days so enough days remain once
            // they are removed: two skipped days give 7 + 2 × 3 = 13 days, and none gives exactly
            // 7.
            DateTime endSearchDate = startSearchDate.AddDays(7+SkipDays.Length*(SkipDays.Length + 1));
            ProfessionalDay[] days = new PetService().GetProfessionalCalendarAvailable(item.id, startSearchDate, endSearchDate);
            // Lazy query that drops skipped weekdays and keeps at most seven days. Any and the
            // repeater enumerate it again, but each pass yields the same ProfessionalDay objects
            // from days, so the times set in the loop below stay in place.
            var resultPd = days.Where(d=>!SkipDays.Contains(d.date.DayOfWeek)).Take(7);
            foreach(var resultProfDay in resultPd) {
                if(item.calendar != null) {
                    // Each shown day takes its times from the search result's own calendar entry
                    // for the same date. A date missing from that calendar, or a result with no
                    // calendar at all, ends up with no times.
                    var professionalDay = item.calendar.FirstOrDefault(c => c.date == resultProfDay.date);
                    resultProfDay.AvailableTimes = professionalDay != null ? professionalDay.AvailableTimes : null;
                }
                else {
                    resultProfDay.AvailableTimes = null;
                }
            }
            // The empty cell replaces the repeater when none of the shown days has at least one
            // time slot.
            if(resultPd == null || !resultPd.Any(pd => (pd.AvailableTimes != null) && pd.AvailableTimes.Length > 0)) {
                TDEmpty.Visible = true;
                RepeaterDays.Visible = false;
            }
            else {
                TDEmpty.Visible = false;
                RepeaterDays.DataSource = resultPd;
                RepeaterDays.DataBind();
            }
            LiteralName.Text = item.name + " (" + item.firstname + " " + item.lastname + ")";
            // Each address line is HTML-encoded before the two are joined with a line break,
            // because Label text is written to the page as markup.
            professionalDescription.Text = HttpUtility.HtmlEncode(item.address1) + "<br/>" + HttpUtility.HtmlEncode(item.address2);
            if(item.image != null) {
                // Both images load from the image page with the professional id; when the result
                // has no image, both are hidden.
                professionalImage.Src = "~/ProfessionalImage.aspx?professionalid=" + item.id;
                professionalImage2.Src = "~/ProfessionalImage.aspx?ProfessionalID=" + item.id;
            }
            else {
                professionalImage.Visible = false;
                professionalImage2.Visible = false;
            }
            // The marker letter is A shifted by MarkerIndex, so index 0 gives A and index 3 gives
            // D; the marker image name ends with that letter.
            ImageMarker.Src = "http://maps.google.com/mapfiles/marker" + char.ConvertFromUtf32(char.ConvertToUtf32("A", 0) + MarkerIndex) + ".png";
        }
    }

    /// <summary>
    /// Runs for each day bound in BuildPage and fills that day's nested RepeaterHours; a day with
    /// no times leaves it unbound.
    /// </summary>
    protected void RepeaterDays_ItemDataBound(Object sender, RepeaterItemEventArgs e) {
        Repeater repeater = (Repeater)e.Item.FindControl("RepeaterHours");
        var avaItems = ((ProfessionalDay)e.Item.DataItem).AvailableTimes;
        if(avaItems != null) {
            // A slot is kept when it starts no earlier than StartTime's time of day, finishes no
            // later than EndTime's, and starts strictly after StartDate. With a 09:00 to 17:00
            // window, 09:00–10:00 is kept, while 08:30–09:30 and 16:30–17:30 are not.
            var resultTimes = avaItems.Where(r => r.start.TimeOfDay >= StartTime.TimeOfDay && r.finish.TimeOfDay <= EndTime.TimeOfDay
                        && r.start > StartDate);
            repeater.DataSource = resultTimes;
            repeater.DataBind();
        }
    }

    /// <summary>
    /// Books the slot whose id is in HiddenAppId for the logged-on user. Both the hidden value and
    /// the "petlog" session value must be present and numeric, or the handler throws before
    /// booking.
    /// </summary>
    protected void LinkConfirm_Click(object sender, EventArgs e) {
        int appid = int.Parse(HiddenAppId.Value);
        LiteralDetails.InnerText = HiddenTextDetails.Value;
        PetDataContext dataContext = new PetDataContext();
        try {
            int userid = int.Parse(Session["petlog"].ToString());
            Account visitor = dataContext.Accounts.First(a => a.id == userid);
            string pettype = "";
            string specialinstructions = "";
            // Index 0 counts as no choice, so pettype stays empty and the pet type line is left
            // out of the professional's email.
            if(petTypeDropDown.SelectedIndex > 0) {
                pettype = petTypeDropDown.SelectedValue;
            }
            if(this.specialInstructionsTxtBox.Text.Trim() != "") {
                specialinstructions = this.specialInstructionsTxtBox.Text.Trim();
            }

            // Only the single ReasonID is booked; the empty strings and the current time fill
            // BookAppointments' remaining parameters.
            BookingResult result = new PetService ().BookAppointments(appid, userid, new int[]{ this.ReasonID }, pettype, specialinstructions, "", "", "", "", "", DateTime.Now);
            // On success the dialog becomes a confirmation: the confirm button, pet type and
            // instructions are hidden, and only Close is shown.
            if(result.success) {
                LabelBookingTitle.InnerText = "Confirmation";
                LiteralDetails.InnerText = "Your appointment for " + HiddenTextDetails.Value + " has been made. You will receive a confirmation email shortly.";
                LinkConfirm.Visible = false;
                petTypePanel.Visible = false;
                petSpecialInstructionsPanel.Visible = false;
                LinkClose.Visible = true;

                // Notices go out in this order: visitor email, visitor SMS, professional email,
                // owner email, professional SMS. Each email send has its own empty catch, so one
                // failed send does not stop the next. Any other exception, such as a missing
                // template, skips all remaining notices through the outer catch, and the booking
                // stays made.
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                System.Net.Mail.MailAddress from = new System.Net.Mail.MailAddress("info@melneria.example", "MelneRia");
                try {
                    AvailableTime availTime = dataContext.AvailableTimes.Where(avt => avt.id == appid).First();
                    // Templates are read from the emails folder under the application root on each
                    // booking, and the braced placeholders are replaced with HTML-encoded values.
                    string text = System.IO.File.ReadAllText(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath + "\\emails\\confirm_template.html");
                    text = text.Replace("{details}", HttpUtility.HtmlEncode(this.HiddenTextDetails.Value));
                    text = text.Replace("{professional}", HttpUtility.HtmlEncode(availTime.Professional.firstname + " " + availTime.Professional.lastname));
                    text = text.Replace("{practice}", HttpUtility.HtmlEncode(availTime.Professional.Account.name));
                    text = text.Replace("{firstname}", HttpUtility.HtmlEncode(visitor.firstname));
                    // The new or existing customer choice only changes this sentence; it is not
                    // passed to BookAppointments.
                    text = text.Replace("{isnewcustomer}", HttpUtility.HtmlEncode(visitor.firstname + " " + visitor.lastname + (this.rdb_newclient.Checked ? " is a new customer." : " is an existing customer.")));

                    System.Net.Mail.MailAddress to = new System.Net.Mail.MailAddress(visitor.email);
                    System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(from, to);
                    message.Subject = "Your appointment at melneria.example";
                    message.IsBodyHtml = true;
                    message.Body = text;
                    try {
                        // The visitor email is sent only when the account's nullable notifyemail
                        // flag is set and true.
                        if(visitor.notifyemail != null && visitor.notifyemail.Value)
                            client.Send(message);
                    }
                    catch { }

                    if(visitor.notifysms != null && visitor.notifysms.Value) {
                        string sms = "This SMS is just for reminding you have a " + this.HiddenTextDetails.Value;
                        // The SMS is an HTTP GET to the gateway with the phone and text
                        // URL-escaped; a missing phone becomes an empty recipient.
                        Uri address = new Uri ("http://api.clickatell.com/http/sendmsg?user=YOUR_SMS_USER&password=YOUR_SMS_PASSWORD&api_id=YOUR_SMS_API_ID&to=" + Uri.EscapeDataString(visitor.phone ?? "") + "&text=" + Uri.EscapeDataString(sms));

                        System.Net.HttpWebRequest hwr = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(address);
                        // A one-second timeout keeps the booking response from waiting long on the
                        // gateway, and a failure here is swallowed.
                        hwr.Timeout = 1000;
                        try {
                            System.Net.HttpWebResponse hresp = (System.Net.HttpWebResponse)hwr.GetResponse();
                            hresp.Close();
                        }
                        catch { }
                    }

                    // The text variable is reused for the professional's template; the visitor
                    // message already holds its own body string, which this does not change.
                    text = System.IO.File.ReadAllText(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath + "\\emails\\appointment_template.html");
                    string details = "<p>" + HttpUtility.HtmlEncode(visitor.firstname + " " + visitor.lastname) + " made an appointment for " + HttpUtility.HtmlEncode(this.HiddenTextDetails.Value) + "</p>" +
                                     "<p>Email: " + HttpUtility.HtmlEncode(visitor.email) + "<br/>Phone: " + HttpUtility.HtmlEncode(visitor.phone) + "</p>";
                    if(pettype != "") {
                        details += "<p>Pet type: " + HttpUtility.HtmlEncode(pettype) + "</p>";
                    }
                    if(specialinstructions.Trim() != "") {
                        // Encoding runs before newlines become line breaks, so the inserted break
                        // tags are the only markup.
                        details += "<p>Special instructions: <br/>"  + HttpUtility.HtmlEncode(specialinstructions).Replace("\n", "<br/>") + ".</p>";
                    }
                    text = text.Replace("{details}", details);
                    // The professional's copy goes to the email on the professional's account, and
                    // is sent only when the professional's notifyemail flag is true.
                    to = new System.Net.Mail.MailAddress (availTime.Professional.Account.email);
                    message = new System.Net.Mail.MailMessage(from, to);
                    message.Subject = "New appointment at melneria.example";
                    message.IsBodyHtml = true;
                    message.Body = text;
                    try {
                        if(availTime.Professional.notifyemail != null && availTime.Professional.notifyemail.Value)
                            client.Send(message);
                    }
                    catch { }

                    // The owner copy is sent whatever the flags say, to the address and name set
                    // in appSettings. It carries the same body as the professional's email and
                    // adds fixed Bcc recipients.
                    to = new System.Net.Mail.MailAddress(System.Configuration.ConfigurationManager.AppSettings["OwnerMailAddress"], System.Configuration.ConfigurationManager.AppSettings["OwnerMailAddressName"]);
                    message = new System.Net.Mail.MailMessage(from, to);
                    message.Bcc.Add(new System.Net.Mail.MailAddress("support@melneria.example", "MelneRia"));
                    message.Bcc.Add(new System.Net.Mail.MailAddress("jordan.doe@mail.example", "Jordan"));
                    message.Subject = "New appointment at melneria.example";
                    message.IsBodyHtml = true;
                    message.Body = text;
                    try {
                        client.Send(message);
                    }
                    catch { }
                    if(availTime.Professional.notifysms != null && availTime.Professional.notifysms.Value) {
                        string sms = visitor.firstname + " " + visitor.lastname + " made an appointment for " + this.HiddenTextDetails.Value;
                        Uri address = new Uri ("http://api.clickatell.com/http/sendmsg?user=YOUR_SMS_USER&password=YOUR_SMS_PASSWORD&api_id=YOUR_SMS_API_ID&to=" + Uri.EscapeDataString(availTime.Professional.Account.phone ?? "") + "&text=" + Uri.EscapeDataString(sms));

                        System.Net.HttpWebRequest hwr = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(address);
                        hwr.Timeout = 1000;
                        // This request has no catch of its own, so a failure lands in the outer
                        // catch; being the last notice, it skips nothing further.
                        System.Net.HttpWebResponse hresp = (System.Net.HttpWebResponse)hwr.GetResponse();
                        hresp.Close();
                    }
                }
                catch(Exception) {
                }
            }
            else {
                // On failure the service's error message is shown, and the dialog keeps its
                // confirm controls.
                this.LabelBookMsg.Text = result.errormsg;
            }
        }
        finally {
            // The data context is disposed even when booking or a lookup throws.
            dataContext.Dispose();
        }
        // Refreshes the booking UpdatePanel so the changed dialog is returned in the partial
        // postback.
        UpdatePanelBooking.Update();
    }

    /// <summary>
    /// Formats a number of minutes as hours and minutes: 90 gives "1 hr 30 min", 120 gives "2 hr",
    /// 45 gives "45 min" and 0 gives an empty string.
    /// </summary>
    protected string GetDuration(int m) {
        string duration = "";
        if(m >= 60) {
            duration += (m / 60) + " hr";
        }
        if (m % 60 != 0) {
            if(duration != "") {
                duration += " ";
            }
            duration += (m % 60) + " min";
        }
        return duration;
    }

    /// <summary>
    /// Runs after a login inside the dialog. The panels switch, the pet list loads for the new
    /// session, and a startup script reopens the dialog for the same slot.
    /// </summary>
    protected void LoginRegister_LoggedOn(object sender, EventArgs e) {
        PanelLoggedOn.Visible = true;
        PanelLoginRegister.Visible = false;
        loadpetnames();
        this.LiteralDetails.InnerText = HiddenTextDetails.Value;
        int appid = int.Parse(HiddenAppId.Value);
        DateTime apptime;
        using(PetDataContext dataContext = new PetDataContext()) {
            // First throws when the slot id is no longer in AvailableTimes.
            apptime = dataContext.AvailableTimes.First(a => a.id == appid).start;
        }
        // Registered against PanelLoggedOn so ScriptManager also runs it after a partial postback.
        // The slot time is passed as a 12-hour time followed by the weekday and full date, and
        // each text value is quoted for the client BookTime call.
        ScriptManager.RegisterStartupScript(PanelLoggedOn, typeof(Controls_ProfessionalItemRow_new), "Popup", "BookTime(\"" + dialogBook.ClientID + "\",\"" + this.HiddenAppId.ClientID + "\",\"" + LiteralDetails.ClientID + "\",\"" + HiddenTextDetails.ClientID + "\"," + appid + ",\"" + apptime.ToString("hh:mmtt, dddd, MMMM dd, yyyy") + "\",\"" + Userid + "\");", true);
    }
    /// <summary>
    /// Choosing another pet loads its saved details into the form and hides Close.
    /// </summary>
    protected void ddlpet_names_selectindexchanged(object sender, EventArgs e) {
        loadpetdata();
        LinkClose.Visible = false;
    }
    /// <summary>
    /// Applies the Cat rule for breed again whenever the user picks a pet type.
    /// </summary>
    protected void petTypeDropDown_OnSelectedIndexChanged(object sender, EventArgs e) {
        breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat"; 
    }

    protected void Button1_Click(object sender, EventArgs e) {
        Response.Write("click works");
    }
}
