/*
 * Extends LinkingTest by starting a SqlServer object over the same temporary folder and giving
 * DatabaseConnectionManagement its connection strings for the three databases. As a result,
 * DatabaseHelper calls and the EF contexts work on the same SQLite files.
 */
using SqlServerStandIn;
using Talmevik.LinkingMedinetAdapterContracts.Common;

namespace Talmevik.LinkingMedinetAdapter.Tests
{
    // The databases of LinkingTest, reached through the SQL Server stand-in as the DatabaseHelpers reach SQL Server.
    public abstract class SqlServerTest : LinkingTest
    {
        private readonly SqlServer sqlServer;

        protected SqlServerTest()
        {
            sqlServer = new SqlServer(Folder);
            DatabaseConnectionManagement.PracnetConnectionString = sqlServer.ConnectionString("Pracnet");
            DatabaseConnectionManagement.MedinetConnectionString = sqlServer.ConnectionString("Medinet");
            DatabaseConnectionManagement.MedinetClinicConnectionString = sqlServer.ConnectionString("MedinetClinic");
        }

        public override void Dispose()
        {
            // Stopped before base.Dispose deletes the folder it works in.
            sqlServer.Dispose();
            base.Dispose();
        }
    }
}
