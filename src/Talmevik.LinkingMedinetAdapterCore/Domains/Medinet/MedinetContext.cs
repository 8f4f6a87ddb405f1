/*
 * Entity Framework Core context over the Medinet database, exposing one DbSet per mapped table;
 * the provider and connection come from the options passed to the constructor.
 */
using Microsoft.EntityFrameworkCore;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    public class MedinetContext : DbContext
    {
        public MedinetContext(DbContextOptions<MedinetContext> options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Lazy-loading proxies make virtual navigation properties such as
            // TBusinessAddress.TBusiness load on first access; mapped navigations must therefore
            // be virtual, and each first access can issue its own query.
            optionsBuilder.UseLazyLoadingProxies();
        }

        public DbSet<MedinetClinic> MedinetClinics { get; set; }

        public DbSet<TBusiness> TBusinesses { get; set; }

        public DbSet<TBankAccount> TBankAccounts { get; set; }

        public DbSet<SMSTemplate> SMSTemplates { get; set; }

        public DbSet<TRelative> TRelatives { get; set; }

        public DbSet<PPMonitorNotification> PPMonitorNotifications { get; set; }

        public DbSet<TLetterHead> TLetterHeads { get; set; }

        public DbSet<TBusinessAddress> TBusinessAddresses { get; set; }

        public DbSet<TLocation> TLocations { get; set; }

        public DbSet<TDoctorPatient> TDoctorPatients { get; set; }

        public DbSet<TSecurityUser> TSecurityUsers { get; set; }

        public DbSet<TSecurityRole> TSecurityRoles { get; set; }

        public DbSet<TSecurityUserRole> TSecurityUserRoles { get; set; }

        public DbSet<TContact> TContacts { get; set; }

        public DbSet<TReferralDetail> TReferralDetails { get; set; }
    }
}
