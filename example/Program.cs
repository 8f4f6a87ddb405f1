/*
 * Sets up two SQLite databases in a new temp folder and points the static
 * DatabaseConnectionManagement at them. It seeds one business on each side, links the pair with
 * LinkingBusinessBusiness, then adds a third business on the Pracnet side and passes it to
 * UpdateBusinessInfo. Every step reads the same cached contexts through the static class until
 * CloseConnection drops them. The listing at the end therefore reads through new contexts. Finally
 * it prints both business tables sorted by name and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using SqlServerStandIn;
using Talmevik.LinkingMedinetAdapterBusiness;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;

namespace Example
{
    // Runs the library as a caller does: link a Pracnet business with a Medinet business, then push a second
    // Pracnet business to Medinet. Usage: dotnet run --project example [pracnet name] [medinet name] [pushed name]
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Arguments are positional, and each missing one falls back to its default. With a
            // single argument, only the Pracnet name changes.
            string pracnetName = args.Length > 0 ? args[0] : "Harbour Medical Centre";
            string medinetName = args.Length > 1 ? args[1] : "Harbour Medical";
            string pushedName = args.Length > 2 ? args[2] : "Northside Day Surgery";
            // CreateTempSubdirectory makes a new, uniquely named folder, so separate runs never
            // share database files.
            string folder = Directory.CreateTempSubdirectory("linking-example").FullName;

            // The options must be set before the first read of PracnetContext or MedinetContext,
            // because those getters build a context once from the options in place at that moment
            // and then reuse it.
            DatabaseConnectionManagement.PracnetContextOptions = new DbContextOptionsBuilder<PracnetContext>().UseSqlite("Data Source=" + Path.Combine(folder, "Pracnet.db")).Options;
            DatabaseConnectionManagement.MedinetContextOptions = new DbContextOptionsBuilder<MedinetContext>().UseSqlite("Data Source=" + Path.Combine(folder, "Medinet.db")).Options;
            // EnsureCreated builds the schema from the model in each empty file. This is also the
            // first read of each context, which creates and caches it.
            DatabaseConnectionManagement.PracnetContext.Database.EnsureCreated();
            DatabaseConnectionManagement.MedinetContext.Database.EnsureCreated();

            using (SqlServer sqlServer = new SqlServer(folder))
            {
                // These strings feed the DatabaseHelper getters, which return null while a string
                // is null or empty.
                DatabaseConnectionManagement.PracnetConnectionString = sqlServer.ConnectionString("Pracnet");
                DatabaseConnectionManagement.MedinetConnectionString = sqlServer.ConnectionString("Medinet");
                DatabaseConnectionManagement.IsWorkingWithPracnet = true;

                // Each record shares its GUID, Name and ABN with the row saved below, so the
                // record handed to the library describes a row that already exists.
                BusinessRecord pracnetBusiness = new BusinessRecord { GUID = Guid.NewGuid(), Name = pracnetName };
                BusinessRecord medinetBusiness = new BusinessRecord { GUID = Guid.NewGuid(), Name = medinetName, ABN = "51 824 753 556" };
                DatabaseConnectionManagement.PracnetContext.Businesses.Add(new Business { GUID = pracnetBusiness.GUID, Name = pracnetBusiness.Name });
                DatabaseConnectionManagement.MedinetContext.TBusinesses.Add(new TBusiness { BusinessGUID = medinetBusiness.GUID, Name = medinetBusiness.Name, ABN = medinetBusiness.ABN });
                // Each context saves to its own file, so the two saves are separate and no single
                // transaction spans them.
                DatabaseConnectionManagement.PracnetContext.SaveChanges();
                DatabaseConnectionManagement.MedinetContext.SaveChanges();

                LinkingBusinessBusiness businessBusiness = new LinkingBusinessBusiness();
                // Passes true as replaceByPracnet, then saves both contexts so that changes
                // tracked on the shared contexts during the call are written.
                businessBusiness.LinkBusinessInfo(pracnetBusiness, medinetBusiness, true);
                DatabaseConnectionManagement.PracnetContext.SaveChanges();
                DatabaseConnectionManagement.MedinetContext.SaveChanges();

                // Only this record carries LinkCode "P" and a RecordCreatedDate. Its
                // LinkedBusinessGuid stays null.
                BusinessRecord pushedBusiness = new BusinessRecord { GUID = Guid.NewGuid(), Name = pushedName, ABN = "33 102 417 032", LinkCode = "P", RecordCreatedDate = DateTime.Now };
                DatabaseConnectionManagement.PracnetContext.Businesses.Add(new Business { GUID = pushedBusiness.GUID, Name = pushedBusiness.Name, ABN = pushedBusiness.ABN });
                // The row is saved first so that it already exists in the Pracnet file when
                // UpdateBusinessInfo runs.
                DatabaseConnectionManagement.PracnetContext.SaveChanges();
                businessBusiness.UpdateBusinessInfo(pushedBusiness);
                // No SaveChanges runs after the update. Disposing the cached contexts drops
                // anything still pending, and the listing below gets fresh contexts that read from
                // the files rather than from tracked entities.
                DatabaseConnectionManagement.CloseConnection();

                Console.WriteLine("Pracnet Businesses:");
                foreach (Business business in DatabaseConnectionManagement.PracnetContext.Businesses.OrderBy(b => b.Name))
                {
                    // {1,-25} left-aligns the name in 25 characters, and a longer name widens the
                    // column rather than being cut. A null MedinetBusinessGuid prints as empty.
                    Console.WriteLine("  {0}  {1,-25} ABN {2,-15} MedinetBusinessGuid {3}", business.GUID, business.Name, business.ABN, business.MedinetBusinessGuid);
                }
                Console.WriteLine("Medinet TBusinesses:");
                foreach (TBusiness business in DatabaseConnectionManagement.MedinetContext.TBusinesses.OrderBy(b => b.Name))
                {
                    Console.WriteLine("  {0}  {1,-25} ABN {2,-15} PracnetBusinessGuid {3}", business.BusinessGUID, business.Name, business.ABN, business.PracnetBusinessGuid);
                }
                // Disposes the contexts created by the listing so that nothing still holds them
                // before cleanup.
                DatabaseConnectionManagement.CloseConnection();
            }
            // Pooled SQLite connections can stay open on the database files after the contexts are
            // disposed. Clearing all pools releases them so the recursive delete can remove the
            // files.
            SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Every property has a setter, including those the interface exposes as get-only, so Main
        /// can fill records with object initialisers.
        /// </summary>
        private class BusinessRecord : ILinkingBusiness
        {
            public string LinkCode { get; set; }
            public Guid? LinkedBusinessGuid { get; set; }
            public Guid GUID { get; set; }
            public string Name { get; set; }
            public string ACN { get; set; }
            public string ABN { get; set; }
            public string Note { get; set; }
            public string ClinicCode { get; set; }
            public Guid? LinkedCreatedGUID { get; set; }
            public Guid? LinkedDeletedGUID { get; set; }
            public Guid? LinkedUpdatedGUID { get; set; }
            public DateTime? RecordCreatedDate { get; set; }
            public DateTime? DeletedDate { get; set; }
            public DateTime? UpdatedDate { get; set; }
        }
    }
}
