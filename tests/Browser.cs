using System.Net;
using System.Text.RegularExpressions;

/// <summary>
/// Drives the running site as a browser does: GET, then full postbacks that carry the page's hidden fields
/// (__VIEWSTATE, __EVENTVALIDATION, the rows' hidden fields), text boxes and checked radio buttons, and the session cookie.
/// </summary>
public class Browser {
    public const string Site = "http://127.0.0.1:8080/";
    public const string Row = "RepeaterResults$ctl00$ProfessionalItemRow$";
    private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site) };
    public string Html = "";

    public async Task<string> Get(string path = "") {
        return Html = await client.GetStringAsync(path);
    }

    public async Task<string> Post(params (string name, string value)[] fields) {
        var form = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input [^>]*>")) {
            string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type");
            if (name != null && (type == "hidden" || type == "text" || type == "radio" && input.Value.Contains("checked=\"checked\"")))
                form[name] = WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? "");
        }
        foreach (var (name, value) in fields) form[name] = value;
        HttpResponseMessage response = await client.PostAsync("Default.aspx", new FormUrlEncodedContent(form));
        return Html = await response.Content.ReadAsStringAsync();
    }

    /// <summary>Clicks a free time of the first row, as its link's BookTime(...) fills the dialog's hidden fields.</summary>
    public (string, string)[] Time(int id, string details) {
        return new[] { (Row + "HiddenAppId", id.ToString()), (Row + "HiddenTextDetails", details) };
    }

    /// <summary>The free times that the first row offers: id and details, as its links pass them to BookTime.</summary>
    public List<(int id, string details)> Times() {
        string row = Html.Substring(0, Html.IndexOf("RepeaterResults_ctl01_", StringComparison.Ordinal));
        return Regex.Matches(row, ",(\\d+),\"(\\d\\d:\\d\\d[AP]M, [^\"]+)\"").Select(m => (int.Parse(m.Groups[1].Value), m.Groups[2].Value)).ToList();
    }

    public Task<string> LogIn(string email, string password, params (string, string)[] fields) {
        return Post(fields.Concat(new[] { (Row + "PanelLoginRegister$TextEmail", email), (Row + "PanelLoginRegister$TextPassword", password),
                                          (Row + "PanelLoginRegister$ButtonLogin", "Log in") }).ToArray());
    }

    public Task<string> Confirm(params (string, string)[] fields) {
        return Post(fields.Concat(new[] { (Row + "LinkConfirm.x", "5"), (Row + "LinkConfirm.y", "5") }).ToArray());
    }

    private static string Attribute(string tag, string name) {
        Match match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
        return match.Success ? match.Groups[1].Value : null;
    }
}
