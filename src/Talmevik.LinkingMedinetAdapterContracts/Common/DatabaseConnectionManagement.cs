/*
 * Holds process-wide state that all linking code shares: one cached EF context per database, the
 * options used to build each, raw connection strings and a flag. Each context getter builds its
 * context on first read from the options set at that moment and reuses it until CloseConnection
 * disposes it and clears the field. Options must therefore be set before first use, and later
 * option changes take effect only after CloseConnection. Helper getters build a new DatabaseHelper
 * on every read. The MixValue overloads pick one of two values.
 */
using Microsoft.EntityFrameworkCore;
using Talmevik.LinkingMedinetAdapterCore;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;

namespace Talmevik.LinkingMedinetAdapterContracts.Common
{
    public static class DatabaseConnectionManagement
    {
        /// <summary>
        /// Each field is null until its getter is first read, and CloseConnection sets it back to
        /// null.
        /// </summary>
        private static PracnetContext pracnetContext;
        private static MedinetContext medinetContext;
        private static MedinetClinicContext medinetClinicContext;

        public static bool IsWorkingWithPracnet { get; set; }

        public static DbContextOptions<PracnetContext> PracnetContextOptions { get; set; }
        public static DbContextOptions<MedinetContext> MedinetContextOptions { get; set; }
        public static DbContextOptions<MedinetClinicContext> MedinetClinicContextOptions { get; set; }

        public static string PracnetConnectionString { get; set; }
        public static string MedinetConnectionString { get; set; }
        public static string MedinetClinicConnectionString { get; set; }

        public static PracnetContext PracnetContext
        {
            // The ??= pattern builds the context only when the field is null and passes whatever
            // options are set at that moment.
            get { return pracnetContext ?? (pracnetContext = new PracnetContext(PracnetContextOptions)); }
        }

        public static MedinetContext MedinetContext
        {
            get { return medinetContext ?? (medinetContext = new MedinetContext(MedinetContextOptions)); }
        }

        public static MedinetClinicContext MedinetClinicContext
        {
            get { return medinetClinicContext ?? (medinetClinicContext = new MedinetClinicContext(MedinetClinicContextOptions)); }
        }

        public static DatabaseHelper PracnetDatabaseHelper
        {
            // Returns a new helper on each read, so callers never share one. It returns null while
            // the connection string is null or empty.
            get { return CreateHelper(PracnetConnectionString); }
        }

        public static DatabaseHelper MedinetDatabaseHelper
        {
            get { return CreateHelper(MedinetConnectionString); }
        }

        public static DatabaseHelper MedinetClinicalDatabaseHelper
        {
            get { return CreateHelper(MedinetClinicConnectionString); }
        }

        /// <summary>
        /// Disposes and clears each created context, so the next getter read builds a fresh one.
        /// Contexts never created are skipped, so a repeat call does nothing.
        /// </summary>
        public static void CloseConnection()
        {
            if (pracnetContext != null)
            {
                pracnetContext.Dispose();
                pracnetContext = null;
            }
            if (medinetContext != null)
            {
                medinetContext.Dispose();
                medinetContext = null;
            }
            if (medinetClinicContext != null)
            {
                medinetClinicContext.Dispose();
                medinetClinicContext = null;
            }
        }

        /// <summary>
        /// Empty counts as missing here. For example, MixValue("", "B", true) gives "B",
        /// MixValue("A", "B", false) gives "B", and MixValue("A", null, false) gives "A". If both
        /// are missing, the other side's value is returned as it is.
        /// </summary>
        public static string MixValue(string pracnetValue, string medinetValue, bool replaceByPracnet)
        {
            if (replaceByPracnet)
            {
                return string.IsNullOrEmpty(pracnetValue) ? medinetValue : pracnetValue;
            }
            return string.IsNullOrEmpty(medinetValue) ? pracnetValue : medinetValue;
        }

        /// <summary>
        /// Only null counts as missing, so a boxed zero or an empty string is kept. String-typed
        /// arguments bind to the string overload at compile time, and only object-typed ones reach
        /// this one.
        /// </summary>
        public static object MixValue(object pracnetValue, object medinetValue, bool replaceByPracnet)
        {
            if (replaceByPracnet)
            {
                return pracnetValue ?? medinetValue;
            }
            return medinetValue ?? pracnetValue;
        }

        private static DatabaseHelper CreateHelper(string connectionString)
        {
            return string.IsNullOrEmpty(connectionString) ? null : new DatabaseHelper(connectionString);
        }
    }
}
