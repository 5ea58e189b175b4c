/*
 * Loads a pet by its id given as text; a non-numeric id makes int.Parse throw, and an unknown id
 * returns null.
 */
using System;
using System.Linq;

public class userprofileservice {
    public Pet getpetbyid(string id) {
        int petid = int.Parse(id);
        using(PetDataContext dataContext = new PetDataContext()) {
            return dataContext.Pets.FirstOrDefault(p => p.id == petid);
        }
    }
}
