/*
 * Runs end-to-end checks through Browser against a running site loaded with known sample data.
 * They cover the start page, login, pet choice, booking, refusal of a double booking, and the
 * mails and SMS found in the run logs. Booking tests take the first row's first free time; each
 * successful booking removes it, so the next test books the following time. Tests in one class run
 * one after another, which keeps them from booking the same time at once.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;
using static Browser;

/// <summary>
/// What a visitor does on the site, against the site that ./run.sh started with the sample data.
/// One class, so that the bookings run one after another.
/// </summary>
public class SiteTests {
    private readonly Browser browser = new Browser();

    [Fact]
    public async Task StartPageListsVisitReasonsAndOneMarkedRowForEachProfessional() {
        string html = await browser.Get();
        // Value 1 is the reason selected by default, which the first results binding uses.
        Assert.Contains("<option selected=\"selected\" value=\"1\">Check-up</option>", html);
        Assert.Contains("Paws & Claws Clinic (Dana Reyes)", html);
        Assert.Contains("mapfiles/markerA.png", html);
        Assert.Contains("Oak Tree Vets (Sam Lee)", html);
        // Rows get marker letters in order, so the second professional gets B.
        Assert.Contains("mapfiles/markerB.png", html);
    }

    [Fact]
    public async Task RowShowsAddressPhotoAndSevenDaysOfTimesOrTheEmptyCell() {
        string html = await browser.Get();
        // The second row's client ids start with ctl01, so everything before it is the first row.
        string first = html.Substring(0, html.IndexOf("RepeaterResults_ctl01_"));
        Assert.Contains("12 Elm Street<br/>Springfield", first);
        // Split gives one more part than the number of matches, so 8 parts means 7 day cells:
        // today plus six days, because the calendar's end is today plus seven and is exclusive.
        Assert.Equal(7, first.Split("<td class=\"day\">").Length - 1);
        Assert.Contains("02:00PM <small>1 hr 30 min</small>", first);
        // A time on today plus six shows that the last day of the range is filled. The date uses
        // invariant culture, as the page renders it.
        Assert.Contains("\"02:00PM, " + DateTime.Today.AddDays(6).ToString("dddd, MMMM dd, yyyy", CultureInfo.InvariantCulture) + "\"", first);
        Assert.Contains("No free times in the coming days.", html.Substring(html.IndexOf("RepeaterResults_ctl01_")));
        Assert.Contains("3 Oak &amp; Main Road<br/>Shelbyville", html);
        byte[] photo = await new HttpClient().GetByteArrayAsync(Site + "ProfessionalImage.aspx?professionalid=1");
        // The first four bytes of the PNG file signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, photo.Take(4));
    }

    [Fact]
    public async Task SignedOutVisitorLogsInAndTheDialogOpensForTheTimeWithTheFirstPet() {
        await browser.Get();
        Assert.Contains(Row + "PanelLoginRegister$ButtonLogin", browser.Html);
        var (id, details) = browser.Times()[0];
        // The time's hidden fields go with the login post, so the page can reopen the dialog for
        // that time once logged on.
        string html = await browser.LogIn("alex@mail.example", "secret", browser.Time(id, details));
        Assert.Contains("," + id + ",\"" + details + "\",\"3\");", html);
        Assert.Contains("<option value=\"1\">Rex</option>", html);
        Assert.Contains("value=\"24.5\"", html);
        // The login button disappears once the session holds an account.
        Assert.DoesNotContain(Row + "PanelLoginRegister$ButtonLogin", html);
    }

    [Fact]
    public async Task WrongPasswordIsRefused() {
        await browser.Get();
        var (id, details) = browser.Times()[0];
        string html = await browser.LogIn("alex@mail.example", "wrong", browser.Time(id, details));
        Assert.Contains("Wrong email or password.", html);
        Assert.Contains(Row + "PanelLoginRegister$ButtonLogin", html);
        // No dialog call is rendered when login fails.
        Assert.DoesNotContain(",\"3\");", html);
    }

    [Fact]
    public async Task ChoosingTheOtherPetFillsItsDetailsAndACatHasNoBreed() {
        await browser.Get();
        var (id, details) = browser.Times()[0];
        await browser.LogIn("alex@mail.example", "secret", browser.Time(id, details));
        // Posting the dropdown as __EVENTTARGET raises its change event, as its autopostback
        // would.
        string html = await browser.Post(("__EVENTTARGET", Row + "ddlpetnames"), (Row + "ddlpetnames", "2"));
        Assert.Contains("value=\"4.2\"", html);
        Assert.Contains("<option selected=\"selected\" value=\"2\">Cat</option>", html);
        Assert.Matches("<select name=\"" + Regex.Escape(Row) + "breedDropDown\"[^>]* disabled=\"disabled\"", html);
    }

    [Fact]
    public async Task ConfirmingBooksTheTimeWhichLeavesTheCalendarAndCannotBeBookedAgain() {
        await browser.Get();
        var (id, details) = browser.Times()[0];
        await browser.LogIn("alex@mail.example", "secret", browser.Time(id, details));
        string html = await browser.Confirm(browser.Time(id, details));
        Assert.Contains("Your appointment for " + details + " has been made.", html);

        // RefreshCalendar makes the page rebind the repeater, and Times reads that new Html.
        html = await browser.Post(("__EVENTARGUMENT", "RefreshCalendar"));
        Assert.DoesNotContain(browser.Times(), t => t.id == id);

        // A new Browser has no session cookie, so it acts as a second visitor. It sets the booked
        // time's hidden fields directly, since that time's link is no longer rendered.
        var other = new Browser();
        await other.Get();
        await other.LogIn("alex@mail.example", "secret", other.Time(id, details));
        html = await other.Confirm(other.Time(id, details));
        Assert.Contains("This time has already been booked. Please choose another time.", html);
    }

    [Fact]
    public async Task BookingSendsTheConfirmationTheAppointmentEmailsAndBothSms() {
        // two bookings, each by a new visitor session: the second's SMS go out only if the first's gateway responses were closed
        foreach (Browser browser in new[] { new Browser(), new Browser() }) {
            await browser.Get();
            var (id, details) = browser.Times()[0];
            await browser.LogIn("alex@mail.example", "secret", browser.Time(id, details));
            await browser.Post(("__EVENTTARGET", Row + "ddlpetnames"), (Row + "ddlpetnames", "2"));
            // The unique note lets the assertions match only this booking's mails.
            string note = "Shy with strangers " + Guid.NewGuid();
            string html = await browser.Confirm(browser.Time(id, details).Concat(new[] { (Row + "client", "rdb_oldclient"), (Row + "specialInstructionsTxtBox", note) }).ToArray());
            Assert.Contains("has been made", html);

            List<string> mails = Mails(details);
            Assert.Contains(mails, m => m.Contains("To: alex@mail.example") && m.Contains("with Dana Reyes at Paws &amp; Claws Clinic")
                                        && m.Contains("Alex Morgan is an existing customer."));
            foreach (string to in new[] { "To: clinic@paws.example", "To: \"MelneRia bookings\" <owner@melneria.example>" }) {
                // The pet type is sent as its id; 2 is the type of the pet chosen above.
                Assert.Contains(mails, m => m.Contains(to) && m.Contains("<p>Pet type: 2</p>") && m.Contains(note));
            }
            string sms = Log("sms.log");
            // Each log line is the phone number, a tab, the message, and a newline.
            Assert.Contains("+15550300\tThis SMS is just for reminding you have a " + details + "\n", sms);
            Assert.Contains("+15550100\tAlex Morgan made an appointment for " + details + "\n", sms);
        }
    }

    [Fact]
    public async Task AnSmsTheGatewayRefusesLeavesTheProfessionalAndOwnerNotices() {
        await browser.Get();
        var (id, details) = browser.Times()[0];
        await browser.LogIn("kim@mail.example", "secret", browser.Time(id, details));
        Assert.Contains("has been made", await browser.Confirm(browser.Time(id, details)));

        List<string> mails = Mails(details);
        Assert.Contains(mails, m => m.Contains("To: kim@mail.example"));
        Assert.Contains(mails, m => m.Contains("To: clinic@paws.example") && m.Contains("Email: kim@mail.example"));
        Assert.Contains(mails, m => m.Contains("<owner@melneria.example>") && m.Contains("Email: kim@mail.example"));
        // Only the professional's SMS is checked; the mails still go to the visitor, the
        // professional and the owner.
        Assert.Contains("+15550100\tKim Park made an appointment for " + details + "\n", Log("sms.log"));
    }

    [Fact]
    public async Task NewVisitorWithoutNoticesGetsNoEmailOrSmsWhileTheOwnerIsMailed() {
        await browser.Get();
        var (id, details) = browser.Times()[0];
        // A fresh address on every run keeps registration clear of the duplicate-email check.
        string email = Guid.NewGuid().ToString("N") + "@mail.example";
        string register = Row + "PanelLoginRegister$";
        await browser.Post(browser.Time(id, details).Concat(new[] { (register + "TextFirstName", "Robin"), (register + "TextLastName", "Fox"),
            (register + "TextNewEmail", email), (register + "TextPhone", "+15550999"), (register + "TextNewPassword", "pw"), (register + "ButtonRegister", "Register") }).ToArray());
        // The rendered dialog call for this time shows that registration logged the visitor on and
        // reopened the dialog.
        Assert.Contains(",\"" + details + "\",\"", browser.Html);
        Assert.Contains("has been made", await browser.Confirm(browser.Time(id, details)));

        List<string> mails = Mails(details);
        Assert.DoesNotContain(mails, m => m.Contains("To: " + email));
        Assert.Contains(mails, m => m.Contains("<owner@melneria.example>") && m.Contains("Email: " + email));
        // No SMS reaches the new visitor's phone.
        Assert.DoesNotContain("+15550999", Log("sms.log"));
    }

    /// <summary>A log that ./run.sh keeps in .run/: mail.log (the SMTP server's) or sms.log (the SMS gateway stand-in's).</summary>
    private static string Log(string name) {
        // AppContext.BaseDirectory is the test output folder, for example tests/bin/Debug/netX/,
        // so four levels up reaches the folder that holds .run.
        return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../.run", name));
    }

    private static List<string> Mails(string details) {
        // The marker separates messages; only those mentioning this booking's details are kept.
        return Log("mail.log").Split("---------- MESSAGE FOLLOWS").Where(m => m.Contains(details)).ToList();
    }
}
