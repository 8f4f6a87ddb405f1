/*
 * An Entity Framework Core context that exposes the Pracnet tables as DbSets. The caller supplies
 * the provider and connection through the options, and OnConfiguring adds lazy loading on top of
 * them.
 */
using Microsoft.EntityFrameworkCore;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    public class PracnetContext : DbContext
    {
        public PracnetContext(DbContextOptions<PracnetContext> options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Lazy-loading proxies load a navigation the first time it is read on a tracked
            // entity. They need every navigation to be virtual, as each one in these entities is,
            // and model building throws otherwise.
            optionsBuilder.UseLazyLoadingProxies();
        }

        public DbSet<PracnetClinic> PracnetClinics { get; set; }

        public DbSet<VaccineCode> VaccineCodes { get; set; }

        public DbSet<Business> Businesses { get; set; }

        public DbSet<BankAccount> BankAccounts { get; set; }

        public DbSet<MessageTemplate> MessageTemplates { get; set; }

        public DbSet<FamilyRelationship> FamilyRelationships { get; set; }

        public DbSet<Contact> Contacts { get; set; }

        public DbSet<LetterHead> LetterHeads { get; set; }

        public DbSet<BusinessAddress> BusinessAddresses { get; set; }

        public DbSet<ProviderBusinessAddress> ProviderBusinessAddresses { get; set; }

        public DbSet<SecurityUserPatient> SecurityUserPatients { get; set; }

        public DbSet<SecurityUser> SecurityUsers { get; set; }

        public DbSet<Immunisation> Immunisations { get; set; }

        public DbSet<ReferralRequest> ReferralRequests { get; set; }
    }
}
