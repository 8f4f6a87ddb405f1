/*
 * Gives each test a fresh temporary folder holding the Pracnet, Medinet and MedinetClinic
 * databases as SQLite files. The schemas are built from the EF models, and the static
 * DatabaseConnectionManagement is pointed at them before any business class runs. Those settings
 * are static and shared, so the assembly attribute turns off parallel tests; otherwise one test's
 * setup could overwrite another's. Helpers create contexts from the same options and seed rows,
 * and Dispose closes the shared connections and pools before it deletes the folder. Contract turns
 * an anonymous object into any ILinking* interface, so tests can pass data contracts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talmevik.LinkingMedinetAdapter.Tests
{
    // Sets up the three databases as SQLite files through the project's own contexts, and
    // DatabaseConnectionManagement as a caller does.
    public abstract class LinkingTest : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so every test gets its own empty folder and
        /// databases.
        /// </summary>
        protected readonly string Folder = Directory.CreateTempSubdirectory("linking").FullName;

        protected LinkingTest()
        {
            // Closes any connections an earlier test left open in the static manager before their
            // options are replaced.
            DatabaseConnectionManagement.CloseConnection();
            DatabaseConnectionManagement.IsWorkingWithPracnet = true;
            DatabaseConnectionManagement.PracnetContextOptions = Options<PracnetContext>("Pracnet");
            DatabaseConnectionManagement.MedinetContextOptions = Options<MedinetContext>("Medinet");
            DatabaseConnectionManagement.MedinetClinicContextOptions = Options<MedinetClinicContext>("MedinetClinic");
            // The connection strings stay null here, so only the EF options are set; SqlServerTest
            // assigns them afterwards.
            DatabaseConnectionManagement.PracnetConnectionString = null;
            DatabaseConnectionManagement.MedinetConnectionString = null;
            DatabaseConnectionManagement.MedinetClinicConnectionString = null;
            foreach (DbContext context in new DbContext[] { Pracnet(), Medinet(), Clinic() })
            {
                using (context)
                {
                    // EnsureCreated builds the schema from the context's model in the empty file,
                    // and the using disposes each context once its schema exists.
                    context.Database.EnsureCreated();
                }
            }
        }

        private DbContextOptions<T> Options<T>(string database) where T : DbContext
        {
            // Each database is a file named after it inside Folder, for example Medinet.db.
            return new DbContextOptionsBuilder<T>().UseSqlite("Data Source=" + Path.Combine(Folder, database + ".db")).Options;
        }

        protected static PracnetContext Pracnet()
        {
            return new PracnetContext(DatabaseConnectionManagement.PracnetContextOptions);
        }

        protected static MedinetContext Medinet()
        {
            return new MedinetContext(DatabaseConnectionManagement.MedinetContextOptions);
        }

        protected static MedinetClinicContext Clinic()
        {
            return new MedinetClinicContext(DatabaseConnectionManagement.MedinetClinicContextOptions);
        }

        /// <summary>
        /// Takes ownership of the context and disposes it after the single SaveChanges, so callers
        /// pass a fresh one such as Medinet().
        /// </summary>
        protected static void Seed(DbContext context, params object[] entities)
        {
            using (context)
            {
                context.AddRange(entities);
                context.SaveChanges();
            }
        }

        // What a caller does after Link*Info: save the batch that the method leaves unsaved.
        protected static void SaveLinks()
        {
            DatabaseConnectionManagement.PracnetContext.SaveChanges();
            DatabaseConnectionManagement.MedinetContext.SaveChanges();
            DatabaseConnectionManagement.MedinetClinicContext.SaveChanges();
        }

        public virtual void Dispose()
        {
            DatabaseConnectionManagement.CloseConnection();
            // Pooled SQLite connections would keep the .db files open, so they are released before
            // the recursive delete removes the folder.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }

    // An ILinking* data contract as a caller hands it in: a proxy over a dictionary of values.
    public class Contract : DispatchProxy
    {
        private Dictionary<string, object> values;

        public static T Of<T>(object values)
        {
            // Create builds the proxy, and then each public property of the anonymous object is
            // copied into the dictionary by name, so only the names the test supplies have values.
            T proxy = Create<T, Contract>();
            ((Contract)(object)proxy).values = values.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(values));
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Strips the four-character get_ or set_ prefix to reach the property name.
            string name = method.Name.Substring(4);
            if (method.Name.StartsWith("set_"))
            {
                values[name] = args[0];
                return null;
            }
            object value;
            // A stored value is returned as it stands, so it must already have the property's
            // exact type; this is why tests cast literals to forms such as (Guid?) or (byte). A
            // missing or null value falls through to the return type's default.
            if (values.TryGetValue(name, out value) && value != null)
            {
                return value;
            }
            return method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
