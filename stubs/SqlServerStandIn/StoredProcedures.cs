// Stand-in for the stored procedures of the Pracnet, Medinet and MedinetClinic SQL Server databases.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// In this stub an unknown procedure name raises this plain Exception subclass, unlike SQL
    /// Server through SqlClient, which raises a SqlException.
    /// </summary>
    internal class ProcedureNotFoundException : Exception
    {
        public ProcedureNotFoundException(string name)
            : base("Could not find stored procedure '" + name + "'.")
        {
        }
    }

    internal static class StoredProcedures
    {
        // A link procedure upserts one row of Table (key Key) on the database it runs on and points BackLink at the caller's record.
        private class LinkProcedure
        {
            public string Table;
            public string Key;
            public string BackLink;
            public string LinkedParameter;
            public string CallerParameter;
            public string Discriminator;
        }

        private static readonly Dictionary<string, LinkProcedure> LinkProcedures = new Dictionary<string, LinkProcedure>(StringComparer.OrdinalIgnoreCase)
        {
            { "sp_UpdateMedinetBusiness", Link("TBusinesses", "BusinessGUID", "PracnetBusinessGuid", "@LinkedBusinessGuid") },
            { "sp_UpdatePracnetBusiness", Link("Businesses", "GUID", "MedinetBusinessGuid", "@LinkedBusinessGuid") },
            { "sp_UpdateMedinetBankAccount", Link("TBankAccounts", "BankAccountGUID", "PracnetBankAccountGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdatePracnetBankAccount", Link("BankAccounts", "GUID", "MedinetBankAccountGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdateMedinetContactAddress", Link("TContactAddress", "AddressGUID", "PracnetContactAddressGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdatePracnetContactAddress", Link("ContactAddresses", "GUID", "MedinetContactAddressGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdateMedinetLetterHead", Link("TLetterHeads", "LetterHeadGUID", "PracnetLetterHeadGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdatePracnetLetterHead", Link("LetterHeads", "GUID", "MedinetLetterHeadGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdateMedinetBusinessAddress", Link("TBusinessAddress", "GUID", "PracnetBusinessAddressGuid", "@LinkedBusinessAddressGuid") },
            { "sp_UpdatePracnetBusinessAddress", Link("BusinessAddresses", "GUID", "MedinetBusinessAddressGuid", "@LinkedBusinessAddressGuid") },
            { "sp_UpdateMedinetDoctorLocation", Link("TLocations", "LocationGUID", "PracnetDoctorLocationGuid", "@LinkedDoctorLocationGuid") },
            { "sp_UpdatePracnetDoctorLocation", Link("ProviderBusinessAddresses", "GUID", "MedinetDoctorLocationGuid", "@LinkedDoctorLocationGuid") },
            { "sp_UpdateMedinetEmailSmsTemplate", Link("SMSTemplates", "GUID", "PracnetEmailSmsTemplateGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdatePracnetEmailSmsTemplate", Link("MessageTemplates", "GUID", "MedinetEmailSmsTemplateGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdateMedinetPatientRelationship", Link("TRelative", "GUID", "PracnetPatientRelationshipGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdatePracnetPatientRelationship", Link("FamilyRelationships", "GUID", "MedinetPatientRelationshipGuid", "@LinkedWithObjectGuid") },
            { "sp_UpdateMedinetUserPatient", Link("TDoctorPatient", "Guid", "PracnetUserPatientGuid", "@LinkedUserPatientGUID") },
            { "sp_UpdatePracnetUserPatient", Link("SecurityUserPatients", "GUID", "MedinetUserPatientGuid", "@LinkedUserPatientGUID") },
            { "sp_UpdateMedinetSecurityUser", Link("TSecurityUser", "userGUID", "PracnetUserGuid", "@LinkedUserGuid") },
            { "sp_UpdatePracnetSecurityUser", Link("SecurityUsers", "GUID", "MedinetUserGuid", "@LinkedUserGuid") },
            { "sp_UpdateMedinetVaccineCode", Link("CN_IMMUNISATION_CODE", "IMMUNISATIONCODEGUID", "PracnetVaccineCodeGuid", "@LinkedVaccineCodeGuid") },
            { "sp_UpdatePracnetVaccineCode", Link("VaccineCodes", "GUID", "MedinetVaccineCodeGuid", "@LinkedVaccineCodeGuid") },
            { "sp_UpdateMedinetImmunisation", Link("CN_IMMUNISATION", "IMMUNISATIONGUID", "PracnetImmunisationGuid", "@LinkedImmunisationGuid") },
            { "sp_UpdatePracnetImmunisation", Link("Immunisations", "GUID", "MedinetImmunisationGuid", "@LinkedImmunisationGuid") },
            { "sp_UpdateMedinetReferalRequest", Link("TReferralDetails", "ReferGUID", "PracnetRefRequestGuid", "@LinkedRefRequestGUID", "@RefRequestGUID") },
            { "sp_UpdatePracnetReferalRequest", Link("ReferralRequests", "GUID", "MedinetRefRequestGuid", "@LinkedRefRequestGUID", "@RefRequestGUID") },
            { "sp_UpdateMedinetPatient", Link("TContacts", "ContactGUID", "PracnetContactGuid", "@LinkedContactGUID", "@ContactGUID", "TPatient") },
            { "sp_UpdatePracnetPatient", Link("Contacts", "GUID", "MedinetContactGuid", "@LinkedContactGUID", "@ContactGUID", "Patient") },
            { "sp_UpdateMedinetDoctorStaff", Link("TContacts", "ContactGUID", "PracnetContactGuid", "@LinkedContactGUID", "@ContactGUID", "TDocStaff") },
            { "sp_UpdatePracnetDoctorStaff", Link("Contacts", "GUID", "MedinetContactGuid", "@LinkedContactGUID", "@ContactGUID", "Employee") },
            { "sp_UpdateMedinetReferralDoctor", Link("TContacts", "ContactGUID", "PracnetContactGuid", "@LinkedContactGUID", "@ContactGUID", "TRefDoc") },
            { "sp_UpdatePracnetReferralDoctor", Link("Contacts", "GUID", "MedinetContactGuid", "@LinkedContactGUID", "@ContactGUID", "ReferringRequestingProvider") },
        };

        // The column that takes a parameter whose column has another name: the field that the class's Link*Info merges with it.
        // A column named here takes no parameter of its own name; any other parameter goes to the column of its own name.
        // A column marked ! takes the negated flag (Link*Info merges the patient's IsEPrescribingEnable with !DisableePrescribing).
        private static readonly Dictionary<string, string> ParameterColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "sp_UpdateMedinetBusinessAddress", "BranchName=Branch IsDefault=DefaultUse LinkedBusinessGUID=BusinessGUID" },
            { "sp_UpdatePracnetBusinessAddress", "LinkedBusinessGUID=BusinessGUID" },
            { "sp_UpdateMedinetDoctorLocation", "LinkedEmployeeGUID=DocStaffGUID LinkedDefaultLetterHeadGUID=DefaultLetterHeadGUID "
                + "LinkedBusinessAddressGUID=BusinessAddressGUID LinkedPayeeProviderGUID=PayeeProviderGUID" },
            { "sp_UpdatePracnetDoctorLocation", "LinkedEmployeeGUID=EmployeeGUID LinkedDefaultLetterHeadGUID=DefaultLetterHeadGUID "
                + "LinkedBusinessAddressGUID=BusinessAddressGUID LinkedPayeeProviderGUID=PayeeProviderGUID" },
            { "sp_UpdateMedinetEmailSmsTemplate", "IsSMS=SMS Body=TemplateEmail Note=Notes" },
            { "sp_UpdateMedinetPatientRelationship", "LinkedPatientGUID=PatientGUID LinkedRelativeGUID=RelativeGUID" },
            { "sp_UpdatePracnetPatientRelationship", "RelativeType=Relationship LinkedPatientGUID=PatientGUID LinkedRelativeGUID=RelativeGUID" },
            { "sp_UpdateMedinetUserPatient", "LinkedUserGUID=UserGuid LinkedPatientGUID=PatientGuid" },
            { "sp_UpdatePracnetUserPatient", "LinkedUserGUID=SecurityUserGUID LinkedPatientGUID=PatientGUID" },
            { "sp_UpdateMedinetSecurityUser", "UserName=user_name Password=user_pwd FullName=user_full_name Description=user_description LinkedContactGUID=referGUID" },
            { "sp_UpdatePracnetSecurityUser", "LinkedContactGUID=ContactGUID" },
            { "sp_UpdateMedinetVaccineCode", "VaccineCode=HIC_CODE VaccineName=TYPE" },
            { "sp_UpdatePracnetVaccineCode", "VaccineCode=Code VaccineName=Vaccine" },
            { "sp_UpdateMedinetImmunisation", "VaccineName=TYPE SiteCode=SITE_CODE VaccineCode=HIC_CODE IsGivenHere=GIVEN_HERE DateOfImmunisation=DATETIME "
                + "LinkedPatientGUID=PatientGUID LinkedDoctorGUID=DoctorGUID" },
            { "sp_UpdatePracnetImmunisation", "Batch=VaccineBatchNumber Sequence=VaccineDose Comment=Note LinkedPatientGUID=PatientGUID" },
            { "sp_UpdateMedinetReferalRequest", "LinkedPatientGUID=PatientGUID LinkedReferDocGUID=ReferDocGUID LinkedDeletedGUID=DeletedGuid" },
            { "sp_UpdatePracnetReferalRequest", "DefaultUse=IsDefault FirstVisit=FirstVisitDate LinkedPatientGUID=PatientGUID "
                + "LinkedReferDocGUID=ReferringProviderGUID LinkedDeletedGUID=DeletedGuid" },
            { "sp_UpdateMedinetPatient", "IsTSI=TSI EmergencyNote=EmergencyContact NextOfKinNote=NextOfKinContact IsEmergencyEqualsNOK=SameAsEmergencyContact "
                + "HasConcessionCard=MedicarePlus HasEFTRegistered=EFT IsAddressSent=SendAddressInd IsCTGCopaymentRegistered=RegisteredForCTGCopayment "
                + "IsEPrescribingEnable=!DisableePrescribing IsEPrescribingMsgShown=ShowMessageEPrescription WarningMessage=Message MedicareNum=Medicare_ "
                + "MedicareOrder=Medicare_Order MedicareExpiry=Medicare_Expiry MedinetAccountTypeValue=AccountTypeID LinkedDeletedGUID=DeletedGUID" },
            { "sp_UpdatePracnetPatient", "Aboriginal=IsAboriginal MASameAddress=IsPAEqualsRA MAddress1=PostalAddress1 MAddress2=PostalAddress2 "
                + "MPostcode=PostalPostcode MState=PostalState MSuburb=PostalSuburb MedicareOrder=MedicareRefNum MedicareExpiry=MedicareExpiryDate "
                + "PensionExpire=PensionExpireDate FundBrandId=FundId HealthFundNum=FundNumber HealthFundRef=FundRef "
                + "PracnetAccountTypeValue=AccountTypeGUID LinkedDeletedGUID=DeletedGUID" },
            { "sp_UpdateMedinetDoctorStaff", "IsTSI=TSI IsVocationallyRegistered=VocationalReg AuthNum=AuthNo ScriptNum=ScriptNo StateRegNum=StateRegNo "
                + "SAWCNum=SAWCNo IsEPrescribingEnable=EnableEPrescribing ContactType=StaffType LinkedDefaultLetterHeadGUID=DefaultLetterHeadGUID "
                + "LinkedDeletedGUID=DeletedGUID" },
            { "sp_UpdatePracnetDoctorStaff", "Aboriginal=IsAboriginal MASameAddress=IsPAEqualsRA MAddress1=PostalAddress1 MAddress2=PostalAddress2 "
                + "MPostcode=PostalPostcode MState=PostalState MSuburb=PostalSuburb ContactType=Type LinkedDefaultLetterHeadGUID=DefaultLetterHeadGUID "
                + "LinkedDeletedGUID=DeletedGUID" },
            { "sp_UpdateMedinetReferralDoctor", "IsTSI=TSI UsePathologyStdForm=STD_FORM Speciality=Specialist ExternalID=eClinicID HealthLinkId=ReferralNetID "
                + "LinkedAttentionGUID=AttentionGUID" },
            { "sp_UpdatePracnetReferralDoctor", "Aboriginal=IsAboriginal MASameAddress=IsPAEqualsRA MAddress1=PostalAddress1 MAddress2=PostalAddress2 "
                + "MPostcode=PostalPostcode MState=PostalState MSuburb=PostalSuburb HealthLinkId=eClinicId LinkedAttentionGUID=AttentionGUID" },
        };

        // These store their input parameters as one row of a table named after the procedure.
        private static readonly HashSet<string> RowProcedures = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "sp_UpdateMedinetFinalizeVisit", "sp_UpdatePracnetFinalizeVisit", "sp_UpdateMedinetLookupValue", "sp_UpdatePracnetLookupValue"
        };

        private static LinkProcedure Link(string table, string key, string backLink, string linkedParameter, string callerParameter = "@GUID", string discriminator = null)
        {
            return new LinkProcedure { Table = table, Key = key, BackLink = backLink, LinkedParameter = linkedParameter, CallerParameter = callerParameter, Discriminator = discriminator };
        }

        // Runs the procedure; returns the value of its output parameter.
        public static Guid? Execute(SqliteConnection db, string name, List<RpcParameter> parameters, out int rows)
        {
            name = name.Replace("[", "").Replace("]", "");
            if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(4);
            }
            rows = 1;
            LinkProcedure link;
            if (LinkProcedures.TryGetValue(name, out link))
            {
                string pairs;
                Dictionary<string, string> renamed = (ParameterColumns.TryGetValue(name, out pairs) ? pairs : "").Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase);
                return Upsert(db, link, renamed, parameters);
            }
            if (!RowProcedures.Contains(name))
            {
                throw new ProcedureNotFoundException(name);
            }
            List<RpcParameter> inputs = parameters.Where(p => !p.IsOutput).ToList();
            List<string> columns = inputs.Select(p => p.Name.TrimStart('@')).ToList();
            NonQuery(db, "CREATE TABLE IF NOT EXISTS [" + name + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ")", null);
            List<Column> existing = Columns(db, name);
            foreach (string column in columns.Where(c => !existing.Any(e => Same(e.Name, c))))
            {
                NonQuery(db, "ALTER TABLE [" + name + "] ADD COLUMN [" + column + "]", null);
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            for (int i = 0; i < inputs.Count; i++)
            {
                values[columns[i]] = ToSqlite(inputs[i].Value);
            }
            Insert(db, name, values);
            return null;
        }

        private static Guid Upsert(SqliteConnection db, LinkProcedure link, Dictionary<string, string> renamed, List<RpcParameter> parameters)
        {
            List<Column> columns = Columns(db, link.Table);
            object linked = ToSqlite(Find(parameters, link.LinkedParameter));
            object caller = ToSqlite(Find(parameters, link.CallerParameter));
            bool exists = linked is string
                && Convert.ToInt64(Scalar(db, "SELECT count(*) FROM [" + link.Table + "] WHERE upper([" + link.Key + "]) = @key", linked)) > 0;
            string key = exists ? (string)linked : Guid.NewGuid().ToString().ToUpperInvariant();

            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (RpcParameter parameter in parameters)
            {
                string name = parameter.Name.TrimStart('@');
                string target;
                Column column = renamed.TryGetValue(name, out target) ? columns.FirstOrDefault(c => Same(c.Name, target.TrimStart('!')))
                    : renamed.Values.Any(v => Same(v.TrimStart('!'), name)) ? null : columns.FirstOrDefault(c => Same(c.Name, name));
                if (parameter.IsOutput || column == null || Same(parameter.Name, link.LinkedParameter) || Same(parameter.Name, link.CallerParameter)
                    || Same(column.Name, link.Key) || Same(column.Name, link.BackLink))
                {
                    continue;
                }
                values[column.Name] = ToSqlite(target != null && target.StartsWith("!") && parameter.Value is bool ? !(bool)parameter.Value : parameter.Value);
            }
            values[link.BackLink] = caller;

            if (exists)
            {
                foreach (Column column in columns.Where(c => c.NotNull && values.ContainsKey(c.Name) && values[c.Name] == DBNull.Value))
                {
                    values.Remove(column.Name);
                }
                List<string> names = values.Keys.ToList();
                string sets = string.Join(", ", names.Select((n, i) => "[" + n + "] = @p" + i));
                NonQuery(db, "UPDATE [" + link.Table + "] SET " + sets + " WHERE upper([" + link.Key + "]) = @key", names.Select(n => values[n]).ToList(), key);
                return Guid.Parse(key);
            }

            values[link.Key] = key;
            if (link.Discriminator != null && columns.Any(c => Same(c.Name, "Discriminator")))
            {
                values["Discriminator"] = link.Discriminator;
            }
            foreach (Column column in columns.Where(c => c.NotNull && (!values.ContainsKey(c.Name) || values[c.Name] == DBNull.Value)))
            {
                values[column.Name] = column.Zero();
            }
            Insert(db, link.Table, values);
            return Guid.Parse(key);
        }

        private class Column
        {
            public string Name;
            public string Type;
            public bool NotNull;

            // The value a NOT NULL column gets when no parameter fills it (readable back by EF).
            public object Zero()
            {
                string type = Type.ToUpperInvariant();
                if (type.Contains("INT"))
                {
                    return 0L;
                }
                if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB"))
                {
                    return 0.0;
                }
                if (type.Contains("BLOB"))
                {
                    return new byte[0];
                }
                if (Name.EndsWith("guid", StringComparison.OrdinalIgnoreCase))
                {
                    return Guid.Empty.ToString();
                }
                if (Name.IndexOf("date", StringComparison.OrdinalIgnoreCase) >= 0 || Name.IndexOf("time", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "0001-01-01 00:00:00";
                }
                return "";
            }
        }

        private static List<Column> Columns(SqliteConnection db, string table)
        {
            List<Column> columns = new List<Column>();
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = "PRAGMA table_info([" + table + "])";
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(new Column { Name = reader.GetString(1), Type = reader.GetString(2), NotNull = reader.GetInt64(3) != 0 });
                    }
                }
            }
            if (columns.Count == 0 && !table.StartsWith("sp_", StringComparison.OrdinalIgnoreCase))
            {
                // In this stub a missing table raises an InvalidOperationException, unlike SQL
                // Server, which raises a SqlException.
                throw new InvalidOperationException("Invalid object name '" + table + "'.");
            }
            return columns;
        }

        private static object Find(List<RpcParameter> parameters, string name)
        {
            RpcParameter parameter = parameters.FirstOrDefault(p => Same(p.Name, name));
            return parameter == null ? null : parameter.Value;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // Values as EF Core's SQLite provider stores them.
        private static object ToSqlite(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Guid)
            {
                return value.ToString().ToUpperInvariant();
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }
            if (value is byte || value is short || value is int || value is long)
            {
                return Convert.ToInt64(value);
            }
            if (value is float)
            {
                return Convert.ToDouble(value);
            }
            return value;
        }

        private static void Insert(SqliteConnection db, string table, Dictionary<string, object> values)
        {
            List<string> names = values.Keys.ToList();
            NonQuery(db, "INSERT INTO [" + table + "] (" + string.Join(", ", names.Select(n => "[" + n + "]")) + ") VALUES ("
                + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")", names.Select(n => values[n]).ToList());
        }

        private static object Scalar(SqliteConnection db, string sql, object key)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.AddWithValue("@key", key);
                return command.ExecuteScalar();
            }
        }

        private static void NonQuery(SqliteConnection db, string sql, List<object> values, string key = null)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; values != null && i < values.Count; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                if (key != null)
                {
                    command.Parameters.AddWithValue("@key", key);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
