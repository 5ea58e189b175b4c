using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
///A professional's free times of one date.
///</summary>
public class ProfessionalDay {
    public DateTime date { get; set; }
    public AvailableTime[] AvailableTimes { get; set; }
}

public class BookingResult {
    public bool success { get; set; }
    public string errormsg { get; set; }
}

/// <summary>
///Free times and bookings.
///</summary>
public class PetService {
    /// <summary>
    ///One day a date from start up to end, each with the professional's times of that date that no appointment holds.
    ///</summary>
    public ProfessionalDay[] GetProfessionalCalendarAvailable(int professionalId, DateTime start, DateTime end) {
        using(PetDataContext dataContext = new PetDataContext()) {
            IQueryable<int> booked = dataContext.Appointments.Select(a => a.availabletimeid);
            List<AvailableTime> times = dataContext.AvailableTimes
                .Where(t => t.Professional.id == professionalId && t.start >= start.Date && t.start < end && !booked.Contains(t.id))
                .OrderBy(t => t.start).ToList();
            List<ProfessionalDay> days = new List<ProfessionalDay>();
            for(DateTime date = start.Date; date < end; date = date.AddDays(1)) {
                days.Add(new ProfessionalDay { date = date, AvailableTimes = times.Where(t => t.start.Date == date).ToArray() });
            }
            return days.ToArray();
        }
    }

    /// <summary>
    ///Books a free time for the visitor, one appointment for each visit reason. The pet's details that the dialog
    ///shows are the visitor's pet's own and are not stored again.
    ///</summary>
    public BookingResult BookAppointments(int availableTimeId, int userId, int[] reasonIds, string pettype, string specialinstructions,
                                          string petname, string petweight, string petgender, string breed, string dob, DateTime created) {
        using(PetDataContext dataContext = new PetDataContext())
        using(NHibernate.ITransaction transaction = dataContext.BeginTransaction()) {
            if(!dataContext.AvailableTimes.Any(t => t.id == availableTimeId)) {
                return new BookingResult { success = false, errormsg = "This time is no longer offered. Please choose another time." };
            }
            if(dataContext.Appointments.Any(a => a.availabletimeid == availableTimeId)) {
                return new BookingResult { success = false, errormsg = "This time has already been booked. Please choose another time." };
            }
            foreach(int reasonId in reasonIds) {
                dataContext.Save(new Appointment { availabletimeid = availableTimeId, userid = userId, reasonid = reasonId,
                                                   pettype = pettype, specialinstructions = specialinstructions, created = created });
            }
            transaction.Commit();
            return new BookingResult { success = true };
        }
    }
}
