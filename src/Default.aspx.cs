/*
 * Builds the start page. The visit reason list is filled only on first load. The results repeater
 * is rebound on first load, on a reason change, and on a postback whose event argument is
 * RefreshCalendar. It shows each professional, ordered by id, with their free times from today
 * through the sixth day after.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;

/// <summary>
///The start page: a visit reason and the professionals with their free times of the coming days.
///</summary>
public class _Default : global::System.Web.UI.Page {
    protected DropDownList DropDownReasons;
    protected Repeater RepeaterResults;

    protected int ReasonID {
        get { return int.Parse(DropDownReasons.SelectedValue); }
    }

    protected void Page_Load(object sender, EventArgs e) {
        if(!IsPostBack) {
            using(PetDataContext dataContext = new PetDataContext()) {
                DropDownReasons.DataSource = dataContext.VisitReasons.OrderBy(vr => vr.id).ToList();
                DropDownReasons.DataBind();
            }
        }
        // Script can request fresh times by posting RefreshCalendar; other postbacks do not rebind
        // here.
        if(!IsPostBack || Request.Form["__EVENTARGUMENT"] == "RefreshCalendar") {
            BindResults();
        }
    }

    protected void DropDownReasons_SelectedIndexChanged(object sender, EventArgs e) {
        BindResults();
    }

    private void BindResults() {
        PetService service = new PetService();
        using(PetDataContext dataContext = new PetDataContext()) {
            // ToList runs the professional query first. The Select then runs in memory and reads
            // the lazy Account while this context is open, and each calendar call opens its own
            // context.
            RepeaterResults.DataSource = dataContext.Professionals.OrderBy(p => p.id).ToList().Select(p => new ResultItem {
                id = p.id, name = p.Account.name, firstname = p.firstname, lastname = p.lastname,
                address1 = p.Account.address1, address2 = p.Account.address2, image = p.image,
                calendar = service.GetProfessionalCalendarAvailable(p.id, DateTime.Today, DateTime.Today.AddDays(7))
            }).ToList();
            RepeaterResults.DataBind();
        }
    }
}
