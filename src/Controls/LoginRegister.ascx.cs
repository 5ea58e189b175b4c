/*
 * Logs a visitor on, or registers a new account, from inside a hosting page. Either path stores
 * the account id in the session and then raises LoggedOn so the host can react. Passwords are kept
 * as SHA-256 hex digests, so login hashes the typed text and compares digests.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.UI.WebControls;

/// <summary>
///Log in with email and password, or register an account; sets Session["petlog"] to the account's id and raises LoggedOn.
///</summary>
public class Controls_LoginRegister : global::System.Web.UI.UserControl {
    protected TextBox TextEmail;
    protected TextBox TextPassword;
    protected TextBox TextFirstName;
    protected TextBox TextLastName;
    protected TextBox TextNewEmail;
    protected TextBox TextPhone;
    protected TextBox TextNewPassword;
    protected Label LabelMessage;

    public event EventHandler LoggedOn;

    protected void ButtonLogin_Click(object sender, EventArgs e) {
        string email = TextEmail.Text.Trim();
        // The password is hashed untrimmed while the email is trimmed, so a password only matches
        // exactly the same text that was hashed at registration.
        string password = Hash(TextPassword.Text);
        using(PetDataContext dataContext = new PetDataContext()) {
            Account account = dataContext.Accounts.FirstOrDefault(a => a.email == email && a.password == password);
            if(account == null) {
                LabelMessage.Text = "Wrong email or password.";
            }
            else {
                LogOn(account.id);
            }
        }
    }

    protected void ButtonRegister_Click(object sender, EventArgs e) {
        string email = TextNewEmail.Text.Trim();
        using(PetDataContext dataContext = new PetDataContext()) {
            // Checked before the duplicate query, so empty input never reaches the database.
            if(email == "" || TextNewPassword.Text == "") {
                LabelMessage.Text = "Please enter an email address and a password.";
            }
            else if(dataContext.Accounts.Any(a => a.email == email)) {
                LabelMessage.Text = "An account with this email address exists already.";
            }
            else {
                Account account = new Account { email = email, password = Hash(TextNewPassword.Text), firstname = TextFirstName.Text.Trim(),
                                                lastname = TextLastName.Text.Trim(), phone = TextPhone.Text.Trim() };
                // The identity insert runs immediately, so account.id is already filled when LogOn
                // reads it on the next line.
                dataContext.Save(account);
                LogOn(account.id);
            }
        }
    }

    private void LogOn(int accountId) {
        // Set before raising the event, so handlers already see the visitor as logged on; the
        // session value is set even when no handler is attached.
        Session["petlog"] = accountId;
        if(LoggedOn != null) {
            LoggedOn(this, EventArgs.Empty);
        }
    }

    private static string Hash(string password) {
        using(SHA256 sha = SHA256.Create()) {
            // Digest bytes AB and 01 format as "AB-01" and become "AB01", so the stored value is
            // 64 uppercase hex characters.
            return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "");
        }
    }
}
