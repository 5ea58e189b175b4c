/*
 * Connects to the site's PostgreSQL database through NHibernate. One session factory is built
 * once, from the PetDB connection string and convention mappings of the eight entity classes
 * below, and it serves every context. Each context owns one session for its whole lifetime.
 * Callers make a context in a using block, query through its IQueryable properties or save
 * entities, and must read their results before disposing it. Entities point at each other either
 * through a many-to-one property (Professional.Account, AvailableTime.Professional) or through a
 * plain int id column that callers compare themselves.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Linq;
using NHibernate.Mapping.ByCode;

/// <summary>
///The site's database (PostgreSQL through NHibernate): one session for each context.
///</summary>
public class PetDataContext : IDisposable {
    /// <summary>
    /// Only these classes get mappings, so a new entity class must be added here before it can be
    /// queried or saved.
    /// </summary>
    private static readonly Type[] entities = { typeof(VisitReason), typeof(PetType), typeof(Breed), typeof(Pet),
        typeof(Account), typeof(Professional), typeof(AvailableTime), typeof(Appointment) };
    /// <summary>
    /// Built by the static initializer on first use of the class; if it fails, for instance because
    /// the PetDB connection string is absent, every later use throws TypeInitializationException.
    /// </summary>
    private static readonly ISessionFactory factory = BuildFactory();
    /// <summary>
    /// Opened when the context is constructed and closed only by Dispose, so a context that is
    /// never disposed keeps its session open.
    /// </summary>
    private readonly ISession session = factory.OpenSession();

    /// <summary>
    /// Each read builds a new deferred query that hits the database only when enumerated, which
    /// must happen before the context is disposed.
    /// </summary>
    public IQueryable<VisitReason> VisitReasons { get { return session.Query<VisitReason>(); } }
    public IQueryable<PetType> PetTypes { get { return session.Query<PetType>(); } }
    public IQueryable<Breed> Breeds { get { return session.Query<Breed>(); } }
    public IQueryable<Pet> Pets { get { return session.Query<Pet>(); } }
    public IQueryable<Account> Accounts { get { return session.Query<Account>(); } }
    public IQueryable<Professional> Professionals { get { return session.Query<Professional>(); } }
    public IQueryable<AvailableTime> AvailableTimes { get { return session.Query<AvailableTime>(); } }
    public IQueryable<Appointment> Appointments { get { return session.Query<Appointment>(); } }

    /// <summary>
    /// The transaction belongs to this context's session, so it must be committed before the
    /// context is disposed.
    /// </summary>
    public ITransaction BeginTransaction() {
        return session.BeginTransaction();
    }

    /// <summary>
    /// Because ids use the identity generator, Save inserts the row at once and fills the entity's
    /// id.
    /// </summary>
    public void Save(object entity) {
        session.Save(entity);
    }

    public void Dispose() {
        session.Dispose();
    }

    private static ISessionFactory BuildFactory() {
        Configuration configuration = new Configuration().DataBaseIntegration(db => {
            db.Dialect<PostgreSQL83Dialect>();
            db.Driver<NpgsqlDriver>();
            db.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["PetDB"].ConnectionString;
        });
        // tables and columns take the names of the classes and members; a reference is stored as <name>id
        ConventionModelMapper mapper = new ConventionModelMapper();
        // Every mapped class takes its id from the database's identity column rather than
        // generating it in code.
        mapper.BeforeMapClass += (inspector, type, map) => map.Id(id => id.Generator(Generators.Identity));
        // For example, Professional.Account maps to column accountid, and
        // AvailableTime.Professional maps to professionalid.
        mapper.BeforeMapManyToOne += (inspector, member, map) => map.Column(member.LocalMember.Name.ToLower() + "id");
        configuration.AddMapping(mapper.CompileMappingFor(entities));
        return configuration.BuildSessionFactory();
    }
}

/// <summary>
/// Members are virtual so NHibernate can build lazy-loading proxies for these classes.
/// </summary>
public class VisitReason {
    public virtual int id { get; set; }
    public virtual string name { get; set; }
}

public class PetType {
    public virtual int id { get; set; }
    public virtual string name { get; set; }
}

public class Breed {
    public virtual int id { get; set; }
    public virtual string name { get; set; }
}

public class Pet {
    public virtual int id { get; set; }
    /// <summary>
    /// The pet's owner and its type and breed are stored as plain int columns, not mapped
    /// references, so queries compare them directly without joins.
    /// </summary>
    public virtual int userid { get; set; }
    public virtual string petname { get; set; }
    public virtual decimal? weight { get; set; }
    public virtual DateTime? dob { get; set; }
    public virtual int pettypeid { get; set; }
    public virtual int breedid { get; set; }
    public virtual string gender { get; set; }
}

public class Account {
    public virtual int id { get; set; }
    public virtual string email { get; set; }
    public virtual string password { get; set; }
    public virtual string firstname { get; set; }
    public virtual string lastname { get; set; }
    public virtual string phone { get; set; }
    public virtual string name { get; set; }
    public virtual string address1 { get; set; }
    public virtual string address2 { get; set; }
    public virtual bool? notifyemail { get; set; }
    public virtual bool? notifysms { get; set; }
}

public class Professional {
    public virtual int id { get; set; }
    /// <summary>
    /// This reference is lazy, so reading its fields needs the session that loaded the professional
    /// still open.
    /// </summary>
    public virtual Account Account { get; set; }
    public virtual string firstname { get; set; }
    public virtual string lastname { get; set; }
    public virtual byte[] image { get; set; }
    public virtual bool? notifyemail { get; set; }
    public virtual bool? notifysms { get; set; }
}

public class AvailableTime {
    public virtual int id { get; set; }
    public virtual Professional Professional { get; set; }
    public virtual DateTime start { get; set; }
    public virtual DateTime finish { get; set; }
}

public class Appointment {
    public virtual int id { get; set; }
    /// <summary>
    /// These ids are plain columns; PetService finds booked times by matching availabletimeid
    /// against AvailableTime.id.
    /// </summary>
    public virtual int availabletimeid { get; set; }
    public virtual int userid { get; set; }
    public virtual int reasonid { get; set; }
    public virtual string pettype { get; set; }
    public virtual string specialinstructions { get; set; }
    public virtual DateTime created { get; set; }
}
