/*
 * Writes a professional's stored image bytes, chosen by the professionalid query value; a missing
 * or non-numeric value makes int.Parse throw, and no image or no professional gives a 404.
 */
using System;
using System.Linq;

/// <summary>
///A professional's photo: ProfessionalImage.aspx?professionalid=N.
///</summary>
public class ProfessionalImage : global::System.Web.UI.Page {
    protected void Page_Load(object sender, EventArgs e) {
        int professionalId = int.Parse(Request.QueryString["professionalid"]);
        using(PetDataContext dataContext = new PetDataContext()) {
            byte[] image = dataContext.Professionals.Where(p => p.id == professionalId).Select(p => p.image).FirstOrDefault();
            if(image == null) {
                Response.StatusCode = 404;
                return;
            }
            // The response is labelled PNG whatever bytes are stored.
            Response.ContentType = "image/png";
            Response.BinaryWrite(image);
        }
    }
}
