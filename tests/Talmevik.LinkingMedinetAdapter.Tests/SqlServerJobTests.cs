/*
 * Tests the business classes that reach the databases only through the DatabaseHelpers, using the
 * connection strings that SqlServerTest sets, and checks their effects directly in the SQLite
 * files with raw ADO.NET. Here a procedure call leaves one row in a table named after the
 * procedure, with one column per parameter name minus its @ and with GUIDs stored as upper-case
 * text. Rows reads such tables back, and Insert fills the view tables. The tests cover procedure
 * calls, setting upserts, view reads, user linking, the error raised when one side has no
 * connection string, and an unknown procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Talmevik.LinkingMedinetAdapterBusiness;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterUtils;
using Xunit;

namespace Talmevik.LinkingMedinetAdapter.Tests
{
    // The jobs that reach the databases through the DatabaseHelpers only: procedures, T-SQL scripts and views.
    public class SqlServerJobTests : SqlServerTest
    {
        /// <summary>
        /// GUIDs appear in these tables as upper-case text, so expected values and inserted view
        /// rows are built in that form.
        /// </summary>
        private static string Upper(Guid guid)
        {
            return guid.ToString().ToUpperInvariant();
        }

        private SqliteConnection Open(string database)
        {
            // Pooling is off, so the file handle closes as soon as the connection is disposed.
            SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, database + ".db") + ";Pooling=False");
            connection.Open();
            return connection;
        }

        private void Insert(string database, string table, params object[] rows)
        {
            using (SqliteConnection connection = Open(database))
            {
                foreach (object row in rows)
                {
                    var columns = row.GetType().GetProperties();
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // The column names and the parameter names both come from the anonymous
                        // row's property names, so each row type gives one INSERT shape, and each
                        // row is inserted with its own command.
                        command.CommandText = "INSERT INTO " + table + " (" + string.Join(", ", columns.Select(c => c.Name)) + ") VALUES ("
                            + string.Join(", ", columns.Select(c => "@" + c.Name)) + ")";
                        foreach (var column in columns)
                        {
                            // A null property is written as SQL NULL through DBNull.Value, which
                            // is how the sparse view row gets its empty columns.
                            command.Parameters.AddWithValue("@" + column.Name, column.GetValue(row) ?? DBNull.Value);
                        }
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private List<Dictionary<string, object>> Rows(string database, string sql)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SqliteConnection connection = Open(database))
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row becomes a map from column name to value; NULL columns come back
                        // as DBNull.Value, not as null.
                        rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
                    }
                }
            }
            return rows;
        }

        private long TableCount(string database, string table)
        {
            // sqlite_master has at most one table of that name, so the count is 0 or 1. SQLite
            // returns it as a 64-bit integer, hence the cast to long.
            return (long)Rows(database, "SELECT count(*) AS n FROM sqlite_master WHERE name = '" + table + "'").Single()["n"];
        }

        [Fact]
        public void UpdateFinalizeVisitInfo_StoresTheParametersAsARowOfTheMedinetProcedure()
        {
            Guid patient = Guid.NewGuid(), accountType = Guid.NewGuid();

            // The quotes in the comment check that text reaches the procedure unchanged; the last
            // argument is null.
            Assert.True(new LinkingFinalizeVisitBusiness().UpdateFinalizeVisitInfo("23,36", accountType, "Paid 'in full'", patient, null));

            Dictionary<string, object> row = Rows("Medinet", "SELECT * FROM sp_UpdateMedinetFinalizeVisit").Single();
            // The null argument is stored as NULL and read back as DBNull.Value.
            Assert.Equal(new object[] { Upper(patient), "23,36", Upper(accountType), "Paid 'in full'", DBNull.Value },
                new[] { row["PatientGuid"], row["AddedItems"], row["AccountTypeGuid"], row["Comment"], row["LinkedCreatedGUID"] });
            // Five columns show that the procedure received exactly these five parameters.
            Assert.Equal(5, row.Count);
        }

        [Fact]
        public void UpdateLookupValueInfo_StoresTheRowInTheMedinetClinicalDatabase()
        {
            Guid provider = Guid.NewGuid(), created = Guid.NewGuid();

            Assert.True(new LinkingLookupValueBusiness().UpdateLookupValueInfo(Contract.Of<ILinkingLookupValue>(
                new { Code = "REASON", Value = "Follow-up", ProviderGUID = provider, Description = "Visit reason", LinkedCreatedGUID = created })));

            Dictionary<string, object> row = Rows("MedinetClinic", "SELECT * FROM sp_UpdateMedinetLookupValue").Single();
            Assert.Equal(new object[] { "REASON", "Follow-up", Upper(provider), "Visit reason", Upper(created) },
                new[] { row["Code"], row["Value"], row["ProviderGUID"], row["Description"], row["LinkedCreatedGUID"] });
            // The Medinet file has no such table, which shows the call went only to the clinical
            // database.
            Assert.Equal(0L, TableCount("Medinet", "sp_UpdateMedinetLookupValue")); // MedinetClinicalDatabaseHelper
        }

        [Fact]
        public void UpdateEmailSmsSettingsInfo_InsertsOrUpdatesTheTwentySettingsInMedinetsClinicTable()
        {
            // This existing setting must be updated in place with its Comment kept, not added a
            // second time.
            Seed(Medinet(), new MedinetClinic { Parameter = "EmailServer", Value = "old.example.com", Comment = "kept" });

            Assert.True(new LinkingEmailSmsSettingsBusiness().UpdateEmailSmsSettingsInfo("clinic", null, true, "proxy", "8080", false, "pu", "pp", "LAN",
                "smtp.example.com", 587, "desk@example.com", "secret", "Dr O'Brien's clinic", "reply@example.com", "Front desk", false, true, true, 10));

            using (MedinetContext medinet = Medinet())
            {
                Dictionary<string, MedinetClinic> settings = medinet.MedinetClinics.ToDictionary(x => x.Parameter);
                // Twenty keys with one seeded row means one row was updated and nineteen were
                // inserted. ToDictionary would also throw on a duplicate Parameter.
                Assert.Equal(20, settings.Count);
                // Every value is stored as text: booleans as True or False, numbers as plain
                // digits, and apostrophes kept as given.
                Assert.Equal(new[] { "clinic", "NULL", "True", "smtp.example.com", "587", "Dr O'Brien's clinic", "False", "10" },
                    new[] { "SMSUserName", "SMSPassword", "SMSUseProxy", "EmailServer", "EmailServerPort", "EmailTitle", "EmailUseSSL", "MaxSizeOfAttach" }
                        .Select(p => settings[p].Value)); // a null setting is stored as the text NULL
                Assert.Equal("kept", settings["EmailServer"].Comment);
            }
            // The Pracnet clinic table stays empty, so the settings are written to Medinet only.
            Assert.Empty(Pracnet().PracnetClinics);
        }

        [Fact]
        public void GetPracnetWaitingRoomViews_ReadsAllRowsOrThoseOfOneMedinetDoctor()
        {
            Guid doctor = Guid.NewGuid(), other = Guid.NewGuid(), service = Guid.NewGuid(), patient = Guid.NewGuid();
            // Three rows: a full one and a sparse one for the doctor, and one for another doctor.
            Insert("Pracnet", "PracnetWaitingRoomViewForMedi",
                new { ServiceGUID = Upper(service), Flag = 2, ApptTime = "2024-03-05 09:30:00", OwedTotal = 12.5, Surname = "Citizen", Reason = (string)null,
                    InvoiceNum = 1042, UR_NO = 77, MedicalRemoved = 1, SortOrder = 3, MedinetDoctorGUID = Upper(doctor), MedinetPatientGUID = Upper(patient) },
                new { ServiceGUID = Upper(Guid.NewGuid()), Flag = (int?)null, ApptTime = (string)null, OwedTotal = (double?)null, Surname = "Lee", Reason = "Flu",
                    InvoiceNum = (int?)null, UR_NO = 78, MedicalRemoved = 0, SortOrder = 1, MedinetDoctorGUID = Upper(doctor), MedinetPatientGUID = (string)null },
                new { ServiceGUID = Upper(Guid.NewGuid()), Flag = 1, ApptTime = "2024-03-05 10:00:00", OwedTotal = 0.0, Surname = "Other", Reason = "Cough",
                    InvoiceNum = 1043, UR_NO = 79, MedicalRemoved = 0, SortOrder = 2, MedinetDoctorGUID = Upper(other), MedinetPatientGUID = (string)null });
            LinkingWaitingRoomBusiness business = new LinkingWaitingRoomBusiness();

            // A null doctor reads every row.
            Assert.Equal(3, business.GetPracnetWaitingRoomViews(null).Count);
            // The read gives no order, so the rows are sorted by UR_NO (77, then 78) before
            // comparing.
            List<ILinkingWaitingRoomView> rows = business.GetPracnetWaitingRoomViews(doctor).OrderBy(x => x.UR_NO).ToList();

            Assert.Equal(new[] { "Citizen", "Lee" }, rows.Select(x => x.Surname));
            ILinkingWaitingRoomView full = rows[0], sparse = rows[1];
            // Columns are converted on the way out: the upper-case GUID text back to Guid, the
            // time text to DateTime, the double 12.5 to decimal 12.5m, and MedicalRemoved 1 to
            // true.
            Assert.Equal(new object[] { service, 2, new DateTime(2024, 3, 5, 9, 30, 0), 12.5m, 1042, 3, true, doctor, patient },
                new object[] { full.ServiceGuid, full.Flag, full.ApptTime, full.OwedTotal, full.InvoiceNum, full.SortOrder, full.MedicalRemoved, full.MedinetDoctorGUID, full.MedinetPatientGUID });
            Assert.Null(full.Reason);
            // NULL columns become null on the nullable properties, while MedicalRemoved 0 reads as
            // false.
            Assert.Equal(new object[] { null, null, null, null, false, null, "Flu" },
                new object[] { sparse.Flag, sparse.ApptTime, sparse.OwedTotal, sparse.InvoiceNum, sparse.MedicalRemoved, sparse.MedinetPatientGUID, sparse.Reason });
        }

        [Fact]
        public void GetPracnetMedicareItemViews_ReadsEveryItem()
        {
            Insert("Pracnet", "PracnetMedicareItemViewForMedi", new { ItemNum = "23", Description = "Level B consultation" }, new { ItemNum = "36", Description = (string)null });

            IList<ILinkingMedicareItemView> items = new LinkingMedicareItemBusiness().GetPracnetMedicareItemViews();

            // Concatenation turns a null Description into an empty string, so "36:" holds whether
            // the view returns null or empty text.
            Assert.Equal(new[] { "23:Level B consultation", "36:" }, items.Select(x => x.ItemNum + ":" + x.Description).OrderBy(x => x));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoadLinkingSecurityUsers_ReadsTheSecurityUserViewOfTheChosenSide(bool isPracnet)
        {
            Guid p1 = Guid.NewGuid(), p2 = Guid.NewGuid(), m1 = Guid.NewGuid();
            Seed(Pracnet(), new SecurityUser { GUID = p1, UserName = "anna", MedinetUserGuid = m1 }, new SecurityUser { GUID = p2, UserName = "bob" });
            Seed(Medinet(), new TSecurityUser { userGUID = m1, user_name = "anna.m", PracnetUserGuid = p1 });

            IList<ILinkingSecurityUserView> users = new LinkingUserBusiness().LoadLinkingSecurityUsers(isPracnet);

            // On the Pracnet side the view lists both Pracnet users, each with its Medinet link as
            // LinkedWithUserGuid; the second user's link is null. On the Medinet side it lists the
            // one Medinet user with its Pracnet link.
            var expected = isPracnet ? new[] { (p1, "anna", (Guid?)m1), (p2, "bob", (Guid?)null) } : new[] { (m1, "anna.m", (Guid?)p1) };
            // The tuples are compared after sorting by UserName, since the read order is not
            // given.
            Assert.Equal(expected, users.Select(x => (x.GUID, x.UserName, x.LinkedWithUserGuid)).OrderBy(x => x.UserName));
        }

        [Fact]
        public void UpdateLinkingSecurityUsers_WritesTheLinkGuidsOnBothSides()
        {
            Guid p1 = Guid.NewGuid(), p2 = Guid.NewGuid(), m1 = Guid.NewGuid();
            // The second user starts with a Medinet link that the update has to remove.
            Seed(Pracnet(), new SecurityUser { GUID = p1, UserName = "anna" }, new SecurityUser { GUID = p2, UserName = "bob", MedinetUserGuid = Guid.NewGuid() });
            Seed(Medinet(), new TSecurityUser { userGUID = m1, user_name = "anna.m" });

            // The first array updates Pracnet users and the second updates Medinet users. An entry
            // with no LinkedWithUserGuid clears that user's link, as the second Pracnet entry
            // does.
            new LinkingUserBusiness().UpdateLinkingSecurityUsers(
                new ILinkingSecurityUserView[] { new LinkingSecurityUserView { GUID = p1, LinkedWithUserGuid = m1 }, new LinkingSecurityUserView { GUID = p2 } },
                new ILinkingSecurityUserView[] { new LinkingSecurityUserView { GUID = m1, LinkedWithUserGuid = p1 } });

            using (PracnetContext pracnet = Pracnet())
            {
                Assert.Equal(m1, pracnet.SecurityUsers.Single(x => x.GUID == p1).MedinetUserGuid);
                Assert.Null(pracnet.SecurityUsers.Single(x => x.GUID == p2).MedinetUserGuid);
            }
            Assert.Equal(p1, Medinet().TSecurityUsers.Single().PracnetUserGuid);
        }

        [Theory]
        [InlineData("Pracnet", "Unable to connect Pracnet database.")]
        [InlineData("Medinet", "Unable to connect Medinet database.")]
        public void UpdateBusinessInfo_WithoutADatabaseHelper_Throws(string missing, string message)
        {
            // Nulls one side's connection string; the other side keeps the value SqlServerTest
            // set.
            if (missing == "Pracnet")
            {
                DatabaseConnectionManagement.PracnetConnectionString = null;
            }
            else
            {
                DatabaseConnectionManagement.MedinetConnectionString = null;
            }

            Exception ex = Assert.Throws<Exception>(() => new LinkingBusinessBusiness().UpdateBusinessInfo(Contract.Of<ILinkingBusiness>(new { GUID = Guid.NewGuid(), Name = "Clinic" })));

            // The message names the side whose connection string was cleared.
            Assert.Equal(message, ex.Message);
            // No Medinet business row was written before the exception.
            Assert.Empty(Medinet().TBusinesses);
        }

        [Fact]
        public void UpdateLinkingRecordDatabase_WithAnUnknownProcedure_ThrowsSqlException()
        {
            // Output parameter for the GUID the procedure would return. It is passed both in the
            // parameter array and as the value to read back.
            SqlParameter output = new SqlParameter("@NewLinkedObjectGUID", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };

            // Calls the shared helper directly with an unknown procedure name, passing true first
            // and then both sides' helpers.
            SqlException ex = Assert.Throws<SqlException>(() => LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(true, "sp_UpdateMedinetNothing",
                DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetDatabaseHelper,
                new[] { SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", Guid.NewGuid()), output }, output));

            // The SqlException message contains the procedure name.
            Assert.Contains("sp_UpdateMedinetNothing", ex.Message);
        }
    }
}
