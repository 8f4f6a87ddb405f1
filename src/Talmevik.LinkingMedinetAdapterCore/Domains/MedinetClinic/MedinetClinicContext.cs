/*
 * Entity Framework Core context separate from MedinetContext, with one DbSet per CN_ table, each
 * named after its table; the options passed to the constructor choose the provider and connection.
 */
using Microsoft.EntityFrameworkCore;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic
{
    public class MedinetClinicContext : DbContext
    {
        public MedinetClinicContext(DbContextOptions<MedinetClinicContext> options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Lazy-loading proxies are switched on, although none of these CN_ entities declares a
            // navigation property.
            optionsBuilder.UseLazyLoadingProxies();
        }

        public DbSet<CN_IMMUNISATION_CODE> CN_IMMUNISATION_CODE { get; set; }

        public DbSet<CN_IMMUNISATION> CN_IMMUNISATION { get; set; }

        public DbSet<CN_FILE> CN_FILE { get; set; }

        public DbSet<CN_TREACTION> CN_TREACTION { get; set; }

        public DbSet<CN_TPATIENT_CLINICAL> CN_TPATIENT_CLINICAL { get; set; }
    }
}
