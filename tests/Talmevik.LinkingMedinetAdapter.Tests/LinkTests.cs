/*
 * Exercises the link operations that pair a Pracnet record with its Medinet or clinic counterpart.
 * Each test seeds both sides through Seed and calls one Link*Info method with two contracts and a
 * flag. Judging by the expected values, the flag makes Pracnet values win when true and Medinet
 * values win when false. The test then calls SaveLinks and reads the stored records back. A
 * winning value gives way to the other side's value when it is null or, for strings, empty.
 * References to other records are translated through those records' own cross-reference GUIDs. The
 * later tests cover the helpers behind these rules, and show that a link whose referenced records
 * are unlinked, or whose record is missing, returns false and writes no cross-reference.
 */
using System;
using System.Linq;
using Talmevik.LinkingMedinetAdapterBusiness;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Xunit;

namespace Talmevik.LinkingMedinetAdapter.Tests
{
    // Link*Info: both records merged field by field, the cross-reference GUIDs set, saved as a caller saves.
    public class LinkTests : LinkingTest
    {
        /// <summary>
        /// Fixed account-type GUID given to the Pracnet patient in the patient test. That test
        /// expects it on Medinet as AccountTypeID 2, so the expectation depends on this exact
        /// value.
        /// </summary>
        private static readonly Guid MedicareAccountType = new Guid("0B8E7A52-1C4D-4F6A-8E2B-3D5C7A9F1E62");

        /// <summary>
        /// Builds a contract of type T whose GUID and ContactGUID both hold the given id, so one
        /// helper fits contracts that read either property. Tests whose contract needs other
        /// members build it with Contract.Of directly.
        /// </summary>
        private static T Of<T>(Guid guid)
        {
            return Contract.Of<T>(new { GUID = guid, ContactGUID = guid });
        }

        [Fact]
        public void LinkBusinessInfo_MergesBothRecordsAndCrossLinksThem()
        {
            Guid pracnetGuid = Guid.NewGuid(), medinetGuid = Guid.NewGuid();
            // The Pracnet ABN is empty and its ACN is left unset, while its Note has a value that
            // Medinet lacks. With Pracnet winning, the empty and unset fields are expected to fill
            // from Medinet and the note to carry across.
            Seed(Pracnet(), new Business { GUID = pracnetGuid, Name = "Pracnet Clinic", ABN = "", Note = "from pracnet" });
            Seed(Medinet(), new TBusiness { BusinessGUID = medinetGuid, Name = "Medinet Clinic", ABN = "51 824 753 556", ACN = "824 753 556" });

            // The true flag makes Pracnet the winning side. The contracts carry only the two
            // business GUIDs, so the expected merged values come from the stored records.
            bool linked = new LinkingBusinessBusiness().LinkBusinessInfo(
                Contract.Of<ILinkingBusiness>(new { GUID = pracnetGuid }), Contract.Of<ILinkingBusiness>(new { GUID = medinetGuid }), true);
            // The assertions run after SaveLinks, so they check what the save leaves in both
            // contexts, not just what the link call changed.
            SaveLinks();

            Assert.True(linked);
            Business pracnet = Pracnet().Businesses.Single();
            TBusiness medinet = Medinet().TBusinesses.Single();
            // Name keeps the Pracnet value. ABN comes from Medinet because the Pracnet one is
            // empty, and ACN because it is null. Note stays the Pracnet value since Medinet had
            // none.
            Assert.Equal(new[] { "Pracnet Clinic", "51 824 753 556", "824 753 556", "from pracnet" }, new[] { pracnet.Name, pracnet.ABN, pracnet.ACN, pracnet.Note });
            // Medinet must end with the same four values, so the merge writes its result to both
            // records, not only to the losing one.
            Assert.Equal(new[] { "Pracnet Clinic", "51 824 753 556", "824 753 556", "from pracnet" }, new[] { medinet.Name, medinet.ABN, medinet.ACN, medinet.Note });
            // Each side stores the other's GUID; the later tests seed these same properties to
            // make referenced records translatable.
            Assert.Equal(medinetGuid, pracnet.MedinetBusinessGuid);
            Assert.Equal(pracnetGuid, medinet.PracnetBusinessGuid);
        }

        [Fact]
        public void LinkBankAccountInfo_TakesMedinetBsbWherePracnetIsEmpty()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            // An empty Pracnet BSB meets a filled Medinet one. Even with Pracnet winning, the
            // empty string counts as missing.
            Seed(Pracnet(), new BankAccount { GUID = p, BSB = "" });
            Seed(Medinet(), new TBankAccount { BankAccountGUID = m, BSB = "062-000" });

            Assert.True(new LinkingBankAccountBusiness().LinkBankAccountInfo(Of<ILinkingBankAccount>(p), Of<ILinkingBankAccount>(m), true));
            SaveLinks();

            BankAccount pracnet = Pracnet().BankAccounts.Single();
            TBankAccount medinet = Medinet().TBankAccounts.Single();
            // Both records end with the Medinet BSB.
            Assert.Equal(new[] { "062-000", "062-000" }, new[] { pracnet.BSB, medinet.BSB });
            Assert.Equal(m, pracnet.MedinetBankAccountGuid);
            Assert.Equal(p, medinet.PracnetBankAccountGuid);
        }

        [Fact]
        public void LinkBusinessAddressInfo_MergesAddressAndPointsMedinetAtTheLinkedBusiness()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pBusiness = Guid.NewGuid(), mBusiness = Guid.NewGuid();
            // The business pair is seeded already linked in both directions, which is what lets
            // the address link set the owning business on the Medinet address.
            Seed(Pracnet(), new Business { GUID = pBusiness, MedinetBusinessGuid = mBusiness },
                new BusinessAddress { GUID = p, BusinessGUID = pBusiness, BranchName = "City", StreetAddress = null, IsDefault = true });
            // The Medinet address starts with a different branch, a street address that Pracnet
            // lacks, DefaultUse false and no BusinessGUID.
            Seed(Medinet(), new TBusiness { BusinessGUID = mBusiness, PracnetBusinessGuid = pBusiness },
                new TBusinessAddress { GUID = m, Branch = "Old branch", StreetAddress = "1 George St", DefaultUse = false });

            Assert.True(new LinkingBusinessAddressBusiness().LinkBusinessAddressInfo(Of<ILinkingBusinessAddress>(p), Of<ILinkingBusinessAddress>(m), true));
            SaveLinks();

            BusinessAddress pracnet = Pracnet().BusinessAddresses.Single();
            TBusinessAddress medinet = Medinet().TBusinessAddresses.Single();
            // Branch and default flag follow Pracnet. The street address comes from Medinet
            // because the Pracnet one is null. A losing false DefaultUse does not override a
            // winning true.
            Assert.Equal(new object[] { "City", "1 George St", true }, new object[] { pracnet.BranchName, pracnet.StreetAddress, pracnet.IsDefault });
            Assert.Equal(new object[] { "City", "1 George St", true }, new object[] { medinet.Branch, medinet.StreetAddress, medinet.DefaultUse });
            // Trace: the Pracnet address belongs to pBusiness, whose MedinetBusinessGuid is
            // mBusiness, so the Medinet address is pointed at mBusiness.
            Assert.Equal(mBusiness, medinet.BusinessGUID);
            Assert.Equal(m, pracnet.MedinetBusinessAddressGuid);
            Assert.Equal(p, medinet.PracnetBusinessAddressGuid);
        }

        [Fact]
        public void LinkDoctorLocationInfo_CopiesTheLinkedLetterHeadDoctorAddressAndPayee()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pHead = Guid.NewGuid(), mHead = Guid.NewGuid(), pDoctor = Guid.NewGuid(), mDoctor = Guid.NewGuid();
            Guid pAddress = Guid.NewGuid(), mAddress = Guid.NewGuid(), pPayee = Guid.NewGuid(), mPayee = Guid.NewGuid();
            // Letter head, doctor, payee and business address are each seeded as linked pairs. The
            // Pracnet location references the doctor, address and payee but sets no letter head.
            Seed(Pracnet(), new LetterHead { GUID = pHead, MedinetLetterHeadGuid = mHead },
                new Employee { GUID = pDoctor, MedinetContactGuid = mDoctor }, new Employee { GUID = pPayee, MedinetContactGuid = mPayee },
                new BusinessAddress { GUID = pAddress, MedinetBusinessAddressGuid = mAddress },
                new ProviderBusinessAddress { GUID = p, ProviderNum = "2426891A", EmployeeGUID = pDoctor, BusinessAddressGUID = pAddress, PayeeProviderGUID = pPayee });
            // The Medinet location has its own provider number and a default letter head, but no
            // doctor, address or payee.
            Seed(Medinet(), new TLetterHead { LetterHeadGUID = mHead, PracnetLetterHeadGuid = pHead },
                new TDocStaff { ContactGUID = mDoctor, PracnetContactGuid = pDoctor }, new TDocStaff { ContactGUID = mPayee, PracnetContactGuid = pPayee },
                new TBusinessAddress { GUID = mAddress, PracnetBusinessAddressGuid = pAddress },
                new TLocation { LocationGUID = m, ProviderNum = "9999999X", DefaultLetterHeadGUID = mHead });

            Assert.True(new LinkingDoctorLocationBusiness().LinkDoctorLocationInfo(Of<ILinkingDoctorLocation>(p), Of<ILinkingDoctorLocation>(m), true));
            SaveLinks();

            ProviderBusinessAddress pracnet = Pracnet().ProviderBusinessAddresses.Single();
            TLocation medinet = Medinet().TLocations.Single();
            // The provider number follows the winning Pracnet value on both sides.
            Assert.Equal(new[] { "2426891A", "2426891A" }, new[] { pracnet.ProviderNum, medinet.ProviderNum });
            // The letter head moves the other way. Medinet's mHead is translated through its
            // PracnetLetterHeadGuid to pHead and set on the Pracnet location, which had none.
            Assert.Equal(pHead, pracnet.DefaultLetterHeadGUID);
            // Each Pracnet reference is translated through the link on the record it points to:
            // pDoctor to mDoctor, pAddress to mAddress and pPayee to mPayee.
            Assert.Equal(new Guid?[] { mDoctor, mAddress, mPayee }, new[] { medinet.DocStaffGUID, medinet.BusinessAddressGUID, medinet.PayeeProviderGUID });
            Assert.Equal(m, pracnet.MedinetDoctorLocationGuid);
            Assert.Equal(p, medinet.PracnetDoctorLocationGuid);
        }

        [Fact]
        public void LinkDoctorStaffInfo_MergesTheDoctorAndCopiesTheLinkedLetterHead()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pHead = Guid.NewGuid(), mHead = Guid.NewGuid();
            // The Pracnet surname is empty. IsPAEqualsRA is true with only Address1 set, Type is
            // 0, and the default letter head is the linked pHead.
            Seed(Pracnet(), new LetterHead { GUID = pHead, MedinetLetterHeadGuid = mHead },
                new Employee { GUID = p, FirstName = "Anna", Surname = "", Address1 = "1 King St", IsPAEqualsRA = true, Type = 0, DefaultLetterHeadGUID = pHead });
            // Medinet has a differing first name, a surname, its own Address1 and MASameAddress
            // false.
            Seed(Medinet(), new TLetterHead { LetterHeadGUID = mHead, PracnetLetterHeadGuid = pHead },
                new TDocStaff { ContactGUID = m, FirstName = "Ann", SurName = "Lee", Address1 = "9 Old Rd", MASameAddress = false });

            Assert.True(new LinkingDoctorStaffBusiness().LinkDoctorStaffInfo(Of<ILinkingDoctorStaff>(p), Of<ILinkingDoctorStaff>(m), true));
            SaveLinks();

            Employee pracnet = Pracnet().Find<Employee>(p);
            TDocStaff medinet = Medinet().Find<TDocStaff>(m);
            // First name follows Pracnet and surname falls back to Medinet. Because IsPAEqualsRA
            // is true, the Pracnet postal address and the Medinet mailing address both take the
            // merged Address1 value, here the Pracnet one.
            Assert.Equal(new[] { "Anna", "Lee", "1 King St" }, new[] { pracnet.FirstName, pracnet.Surname, pracnet.PostalAddress1 });
            Assert.Equal(new[] { "Anna", "Lee", "1 King St" }, new[] { medinet.FirstName, medinet.SurName, medinet.MAddress1 });
            // Pracnet Type 0 is expected to arrive on Medinet as StaffType 1, so the two systems
            // encode this value differently.
            Assert.Equal((byte)1, medinet.StaffType);
            // EnableEPrescribing is expected to be false; no e-prescribing value was seeded on
            // either side.
            Assert.False(medinet.EnableEPrescribing);
            // The Pracnet letter head pHead is translated through its MedinetLetterHeadGuid to
            // mHead.
            Assert.Equal(mHead, medinet.DefaultLetterHeadGUID);
            Assert.Equal(m, pracnet.MedinetContactGuid);
            Assert.Equal(p, medinet.PracnetContactGuid);
        }

        [Fact]
        public void LinkEmailSmsTemplateInfo_MergesSubjectAndBodyOfTheSmsTemplate()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            // The Pracnet template is flagged as SMS and has a subject, but its body is empty and
            // it has no note.
            Seed(Pracnet(), new MessageTemplate { GUID = p, IsSMS = true, Subject = "Reminder", Body = "" });
            // The Medinet template has SMS false, an SMS text in Template, an email text in
            // TemplateEmail, and notes.
            Seed(Medinet(), new SMSTemplate { GUID = m, SMS = false, Subject = "Old", Template = "See you at 9", TemplateEmail = "Dear patient", Notes = "m note" });

            Assert.True(new LinkingEmailSmsTemplateBusiness().LinkEmailSmsTemplateInfo(Of<ILinkingEmailSmsTemplate>(p), Of<ILinkingEmailSmsTemplate>(m), true));
            SaveLinks();

            MessageTemplate pracnet = Pracnet().MessageTemplates.Single();
            SMSTemplate medinet = Medinet().SMSTemplates.Single();
            // Subject follows Pracnet. Body and note come from Medinet because the Pracnet ones
            // are empty or unset. The body is taken from Medinet's Template, not from
            // TemplateEmail.
            Assert.Equal(new[] { "Reminder", "See you at 9", "m note" }, new[] { pracnet.Subject, pracnet.Body, pracnet.Note });
            // TemplateEmail is expected to keep its seeded Medinet text.
            Assert.Equal(new[] { "Reminder", "See you at 9", "m note", "Dear patient" }, new[] { medinet.Subject, medinet.Template, medinet.Notes, medinet.TemplateEmail });
            // SMS follows the winning Pracnet IsSMS flag.
            Assert.True(medinet.SMS);
            Assert.Equal(m, pracnet.MedinetEmailSmsTemplateGuid);
            Assert.Equal(p, medinet.PracnetEmailSmsTemplateGuid);
        }

        [Fact]
        public void LinkImmunisationInfo_MergesAndCopiesTheLinkedPatientDoctorAndLocation()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pPatient = Guid.NewGuid(), mPatient = Guid.NewGuid();
            Guid pDoctor = Guid.NewGuid(), mDoctor = Guid.NewGuid(), pLocation = Guid.NewGuid(), mLocation = Guid.NewGuid();
            // The location is seeded with its doctor and its own Medinet link. The immunisation
            // references the patient and uses that location as both provider and information
            // provider. Its batch number is null and its dose is 2.
            Seed(Pracnet(), new Patient { GUID = pPatient, MedinetContactGuid = mPatient }, new Employee { GUID = pDoctor, MedinetContactGuid = mDoctor },
                new ProviderBusinessAddress { GUID = pLocation, EmployeeGUID = pDoctor, MedinetDoctorLocationGuid = mLocation },
                new Immunisation { GUID = p, VaccineName = "Fluvax", VaccineBatchNumber = null, VaccineDose = 2, PatientGUID = pPatient, ProviderGUID = pLocation, InformationProviderGUID = pLocation });
            // The Medinet immunisation lives in the Clinic() context, with a type and a batch but
            // no references.
            Seed(Clinic(), new CN_IMMUNISATION { IMMUNISATIONGUID = m, TYPE = "Influenza", BATCH = "B123" });

            Assert.True(new LinkingImmunisationBusiness().LinkImmunisationInfo(Of<ILinkingImmunisation>(p), Of<ILinkingImmunisation>(m), true));
            SaveLinks();

            Immunisation pracnet = Pracnet().Immunisations.Single();
            CN_IMMUNISATION medinet = Clinic().CN_IMMUNISATION.Single();
            // Name and dose follow Pracnet. The batch comes from Medinet because the Pracnet one
            // is null. The dose lands in SEQUENCE as a byte.
            Assert.Equal(new object[] { "Fluvax", "B123", (byte)2 }, new object[] { pracnet.VaccineName, pracnet.VaccineBatchNumber, pracnet.VaccineDose });
            Assert.Equal(new object[] { "Fluvax", "B123", (byte)2 }, new object[] { medinet.TYPE, medinet.BATCH, medinet.SEQUENCE });
            // Trace: pPatient gives mPatient, and ProviderGUID pLocation gives mLocation through
            // the location's link. DoctorGUID comes from the location's EmployeeGUID pDoctor,
            // which gives mDoctor.
            Assert.Equal(new Guid?[] { mPatient, mDoctor, mLocation }, new[] { medinet.PatientGUID, medinet.DoctorGUID, medinet.ProviderGUID });
            Assert.Equal(m, pracnet.MedinetImmunisationGuid);
            Assert.Equal(p, medinet.PracnetImmunisationGuid);
        }

        [Fact]
        public void LinkImmunisationInfo_MedinetWins_PatientAndLocationNotLinkedYet_KeepsThePracnetLinks()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pPatient = Guid.NewGuid(), mPatient = Guid.NewGuid(), unlinkedPatient = Guid.NewGuid(), unlinkedLocation = Guid.NewGuid();
            // The Pracnet patient is linked, but the immunisation has no provider or information
            // provider.
            Seed(Pracnet(), new Patient { GUID = pPatient, MedinetContactGuid = mPatient }, new Immunisation { GUID = p, VaccineName = "Fluvax", PatientGUID = pPatient });
            // These Medinet patient and location records have no Pracnet link.
            Seed(Medinet(), new TPatient { ContactGUID = unlinkedPatient }, new TLocation { LocationGUID = unlinkedLocation });
            // The Clinic() immunisation points at the unlinked patient and location.
            Seed(Clinic(), new CN_IMMUNISATION { IMMUNISATIONGUID = m, TYPE = "Influenza", PatientGUID = unlinkedPatient, ProviderGUID = unlinkedLocation });

            // False makes Medinet the winning side.
            Assert.True(new LinkingImmunisationBusiness().LinkImmunisationInfo(Of<ILinkingImmunisation>(p), Of<ILinkingImmunisation>(m), false));
            SaveLinks();

            Immunisation pracnet = Pracnet().Immunisations.Single();
            CN_IMMUNISATION medinet = Clinic().CN_IMMUNISATION.Single();
            // The vaccine name takes the Medinet TYPE. PatientGUID keeps pPatient because the
            // Medinet patient has no Pracnet link to translate through. InformationProviderGUID
            // stays null.
            Assert.Equal(new object[] { "Influenza", pPatient, null }, new object[] { pracnet.VaccineName, pracnet.PatientGUID, pracnet.InformationProviderGUID });
            // Medinet's patient is still replaced by mPatient, the Pracnet patient's link, even
            // with Medinet winning. Its unlinked location stays in place, and Pracnet had no
            // provider to offer.
            Assert.Equal(new Guid?[] { mPatient, unlinkedLocation }, new[] { medinet.PatientGUID, medinet.ProviderGUID });
            Assert.Equal(p, medinet.PracnetImmunisationGuid);
        }

        [Fact]
        public void LinkLetterHeadInfo_MergesTextAndStyles()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            // Left1 is empty on Pracnet, Left1Style is set and Right1Style is unset. Medinet has
            // both styles and a Left1 text.
            Seed(Pracnet(), new LetterHead { GUID = p, Name = "Main", Left1 = "", Left1Style = new byte[] { 1 } });
            Seed(Medinet(), new TLetterHead { LetterHeadGUID = m, Name = "Old", Left1 = "Dr A Lee", Left1Style = new byte[] { 2 }, Right1Style = new byte[] { 3 } });

            Assert.True(new LinkingLetterHeadBusiness().LinkLetterHeadInfo(Of<ILinkingLetterHead>(p), Of<ILinkingLetterHead>(m), true));
            SaveLinks();

            LetterHead pracnet = Pracnet().LetterHeads.Single();
            TLetterHead medinet = Medinet().TLetterHeads.Single();
            // Name and Left1Style follow Pracnet. Left1 and Right1Style come from Medinet because
            // the Pracnet ones are empty or null, and the byte-array styles are compared element
            // by element.
            Assert.Equal(new object[] { "Main", "Dr A Lee", new byte[] { 1 }, new byte[] { 3 } }, new object[] { pracnet.Name, pracnet.Left1, pracnet.Left1Style, pracnet.Right1Style });
            Assert.Equal(new object[] { "Main", "Dr A Lee", new byte[] { 1 }, new byte[] { 3 } }, new object[] { medinet.Name, medinet.Left1, medinet.Left1Style, medinet.Right1Style });
            Assert.Equal(m, pracnet.MedinetLetterHeadGuid);
            Assert.Equal(p, medinet.PracnetLetterHeadGuid);
        }

        [Fact]
        public void LinkPatientInfo_MergesThePatientAndMapsTheAccountType()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            // The Pracnet patient has an empty surname, Type 1, a MedicareRefNum of 3 held as a
            // string, and the fixed account type. It also has an empty next-of-kin note and true
            // emergency and e-prescribing flags.
            Seed(Pracnet(), new Patient { GUID = p, FirstName = "Jane", Surname = "", Type = 1, MedicareRefNum = "3", AccountTypeGUID = MedicareAccountType,
                NextOfKinNote = "", IsEmergencyEqualsNOK = true, IsEPrescribingEnable = true });
            // The Medinet patient has a different first name, a surname, Type 2, a next-of-kin
            // note and SameAsEmergencyContact false.
            Seed(Medinet(), new TPatient { ContactGUID = m, FirstName = "Janet", SurName = "Citizen", Type = 2, NextOfKinContact = "Call her sister", SameAsEmergencyContact = false });

            Assert.True(new LinkingPatientBusiness().LinkPatientInfo(Of<ILinkingPatient>(p), Of<ILinkingPatient>(m), true));
            SaveLinks();

            Patient pracnet = Pracnet().Find<Patient>(p);
            TPatient medinet = Medinet().Find<TPatient>(m);
            Assert.Equal(new object[] { "Jane", "Citizen", (byte)1 }, new object[] { pracnet.FirstName, pracnet.Surname, pracnet.Type });
            // Names and Type follow the merge on both sides. MedicarePlus, SendAddressInd and
            // MASameAddress are expected to be false on Medinet.
            Assert.Equal(new object[] { "Jane", "Citizen", (byte)1, false, false, false }, new object[] { medinet.FirstName, medinet.SurName, medinet.Type, medinet.MedicarePlus, medinet.SendAddressInd, medinet.MASameAddress });
            // The empty Pracnet next-of-kin note is filled from Medinet, while the true Pracnet
            // flags win.
            Assert.Equal(new object[] { "Call her sister", true, true }, new object[] { pracnet.NextOfKinNote, pracnet.IsEmergencyEqualsNOK, pracnet.IsEPrescribingEnable });
            // SameAsEmergencyContact takes the Pracnet true. DisableePrescribing is the inverse of
            // the true Pracnet IsEPrescribingEnable, so it ends false.
            Assert.Equal(new object[] { "Call her sister", true, false }, new object[] { medinet.NextOfKinContact, medinet.SameAsEmergencyContact, medinet.DisableePrescribing });
            // The MedicareRefNum text 3 is expected as the short Medicare_Order 3.
            Assert.Equal((short)3, medinet.Medicare_Order);
            // MedicareAccountType on Pracnet is expected to become AccountTypeID 2 on Medinet.
            Assert.Equal(2, medinet.AccountTypeID);
            Assert.Equal(m, pracnet.MedinetContactGuid);
            Assert.Equal(p, medinet.PracnetContactGuid);
        }

        [Fact]
        public void LinkPatientRelationshipInfo_CopiesTheLinkedPatientAndRelative()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pPatient = Guid.NewGuid(), mPatient = Guid.NewGuid(), pRelative = Guid.NewGuid(), mRelative = Guid.NewGuid();
            // Both patients are seeded as linked pairs, and the Pracnet relationship name is
            // empty.
            Seed(Pracnet(), new Patient { GUID = pPatient, MedinetContactGuid = mPatient }, new Patient { GUID = pRelative, MedinetContactGuid = mRelative },
                new FamilyRelationship { GUID = p, Relationship = "", PatientGUID = pPatient, RelativeGUID = pRelative });
            Seed(Medinet(), new TPatient { ContactGUID = mPatient, PracnetContactGuid = pPatient }, new TPatient { ContactGUID = mRelative, PracnetContactGuid = pRelative },
                new TRelative { GUID = m, RelativeType = "Mother" });

            // Unlike most tests, the Medinet contract carries RelativeType as well as the GUID,
            // and it matches the stored TRelative value.
            Assert.True(new LinkingPatientRelationshipBusiness().LinkPatientRelationshipInfo(
                Of<ILinkingPatientRelationship>(p), Contract.Of<ILinkingPatientRelationship>(new { GUID = m, RelativeType = "Mother" }), true));
            SaveLinks();

            FamilyRelationship pracnet = Pracnet().FamilyRelationships.Single();
            TRelative medinet = Medinet().TRelatives.Single();
            // The empty Pracnet relationship takes the Medinet value, and both sides end equal.
            Assert.Equal(new[] { "Mother", "Mother" }, new[] { pracnet.Relationship, medinet.RelativeType });
            // Patient and relative are translated through their MedinetContactGuid links.
            Assert.Equal(new Guid?[] { mPatient, mRelative }, new[] { medinet.PatientGUID, medinet.RelativeGUID });
            Assert.Equal(m, pracnet.MedinetPatientRelationshipGuid);
            Assert.Equal(p, medinet.PracnetPatientRelationshipGuid);
        }

        [Fact]
        public void LinkReferralRequestInfo_MergesPeriodAndFlagsAndCopiesTheLinkedPatientAndDoctor()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pPatient = Guid.NewGuid(), mPatient = Guid.NewGuid(), pDoctor = Guid.NewGuid(), mDoctor = Guid.NewGuid();
            DateTime firstVisit = new DateTime(2024, 3, 1);
            // The Pracnet ReferralPeriod is the bare 12 and IsDefault is true. The patient and the
            // referring provider are linked pairs.
            Seed(Pracnet(), new Patient { GUID = pPatient, MedinetContactGuid = mPatient }, new ReferringRequestingProvider { GUID = pDoctor, MedinetContactGuid = mDoctor },
                new ReferralRequest { GUID = p, ReferralPeriod = "12", IsDefault = true, PatientGUID = pPatient, ReferringProviderGUID = pDoctor });
            Seed(Medinet(), new TPatient { ContactGUID = mPatient, PracnetContactGuid = pPatient }, new TRefDoc { ContactGUID = mDoctor, PracnetContactGuid = pDoctor },
                new TReferralDetail { ReferGUID = m, ReferralPeriod = "6 mths", DefaultUse = false });

            // The Pracnet contract carries FirstVisit and IsGP, which the stored ReferralRequest
            // does not set. The expected values show both are taken from the contract and written
            // to both sides.
            Assert.True(new LinkingReferalRequestBusiness().LinkReferralRequestInfo(
                Contract.Of<ILinkingReferalRequest>(new { RefRequestGUID = p, FirstVisit = (DateTime?)firstVisit, IsGP = true }),
                Contract.Of<ILinkingReferalRequest>(new { RefRequestGUID = m }), true));
            SaveLinks();

            ReferralRequest pracnet = Pracnet().ReferralRequests.Single();
            TReferralDetail medinet = Medinet().TReferralDetails.Single();
            // Pracnet keeps 12 and gains the contract's first visit and GP flag.
            Assert.Equal(new object[] { "12", true, firstVisit, true }, new object[] { pracnet.ReferralPeriod, pracnet.IsDefault, pracnet.FirstVisitDate, pracnet.IsGP });
            // On Medinet the period is expected as 12 mths, so the text gains a suffix when it is
            // written there. DefaultUse takes the winning true.
            Assert.Equal(new object[] { "12 mths", true, firstVisit, true }, new object[] { medinet.ReferralPeriod, medinet.DefaultUse, medinet.FirstVisit, medinet.IsGP });
            // Patient and referring doctor are translated through their MedinetContactGuid links.
            Assert.Equal(new Guid?[] { mPatient, mDoctor }, new[] { medinet.PatientGUID, medinet.ReferDocGUID });
            Assert.Equal(m, pracnet.MedinetRefRequestGuid);
            Assert.Equal(p, medinet.PracnetRefRequestGuid);
        }

        [Fact]
        public void LinkReferralDoctorInfo_MergesTheDoctorAndCopiesTheLinkedAttention()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pAttention = Guid.NewGuid(), mAttention = Guid.NewGuid();
            // The Pracnet referring provider has an empty first name, Type 1, a speciality, and an
            // attention contact that is a linked employee.
            Seed(Pracnet(), new Employee { GUID = pAttention, MedinetContactGuid = mAttention },
                new ReferringRequestingProvider { GUID = p, Surname = "Smith", FirstName = "", Type = 1, IsPAEqualsRA = false, Speciality = "Cardiology", AttentionGUID = pAttention });
            Seed(Medinet(), new TDocStaff { ContactGUID = mAttention, PracnetContactGuid = pAttention },
                new TRefDoc { ContactGUID = m, SurName = "Smyth", FirstName = "John", Type = 2, MASameAddress = true, Specialist = "Cardiac" });

            Assert.True(new LinkingReferralDoctorBusiness().LinkReferralDoctorInfo(Of<ILinkingReferralDoctor>(p), Of<ILinkingReferralDoctor>(m), true));
            SaveLinks();

            ReferringRequestingProvider pracnet = Pracnet().Find<ReferringRequestingProvider>(p);
            TRefDoc medinet = Medinet().Find<TRefDoc>(m);
            // Surname, speciality and Type follow Pracnet, and the empty first name is filled from
            // Medinet.
            Assert.Equal(new object[] { "Smith", "John", "Cardiology", (byte)1 }, new object[] { pracnet.Surname, pracnet.FirstName, pracnet.Speciality, pracnet.Type });
            Assert.Equal(new object[] { "Smith", "John", "Cardiology", (byte)1 }, new object[] { medinet.SurName, medinet.FirstName, medinet.Specialist, medinet.Type });
            // AttentionGUID pAttention is translated through the employee's link to mAttention.
            Assert.Equal(mAttention, medinet.AttentionGUID);
            Assert.Equal(m, pracnet.MedinetContactGuid);
            Assert.Equal(p, medinet.PracnetContactGuid);
        }

        [Fact]
        public void LinkSecurityUserInfo_MergesTheUserCopiesTheLinkedContactAndAddsTheLimitedPatientsRole()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pContact = Guid.NewGuid(), mContact = Guid.NewGuid(), role = Guid.NewGuid();
            // The Pracnet user has an empty full name, AccessPatientsType 2, and a linked employee
            // as its contact.
            Seed(Pracnet(), new Employee { GUID = pContact, MedinetContactGuid = mContact },
                new SecurityUser { GUID = p, UserName = "jsmith", FullName = "", AccessPatientsType = 2, ContactGUID = pContact });
            // A Medinet role named Limited Patients is seeded, and the Medinet user has no role
            // rows yet.
            Seed(Medinet(), new TDocStaff { ContactGUID = mContact, PracnetContactGuid = pContact }, new TSecurityRole { roleGUID = role, role_name = "Limited Patients" },
                new TSecurityUser { userGUID = m, user_name = "john", user_full_name = "John Smith", AccessPatientsType = 0 });

            Assert.True(new LinkingUserBusiness().LinkSecurityUserInfo(Of<ILinkingSecurityUser>(p), Of<ILinkingSecurityUser>(m), true));
            SaveLinks();

            SecurityUser pracnet = Pracnet().SecurityUsers.Single();
            TSecurityUser medinet = Medinet().TSecurityUsers.Single();
            // User name and access type follow Pracnet, and the empty Pracnet full name takes the
            // Medinet one.
            Assert.Equal(new object[] { "jsmith", "John Smith", (byte)2 }, new object[] { pracnet.UserName, pracnet.FullName, pracnet.AccessPatientsType });
            Assert.Equal(new object[] { "jsmith", "John Smith", (byte)2 }, new object[] { medinet.user_name, medinet.user_full_name, medinet.AccessPatientsType });
            // The contact pContact becomes referGUID mContact through the employee's link.
            Assert.Equal(mContact, medinet.referGUID);
            // With AccessPatientsType 2, the link is expected to add exactly one user-role row
            // joining the Medinet user to the Limited Patients role.
            TSecurityUserRole userRole = Medinet().TSecurityUserRoles.Single();
            Assert.Equal(new Guid?[] { m, role }, new[] { userRole.userGUID, userRole.roleGUID });
            Assert.Equal(m, pracnet.MedinetUserGuid);
            Assert.Equal(p, medinet.PracnetUserGuid);
        }

        [Fact]
        public void LinkUserPatientInfo_CopiesTheLinkedUserAndPatient()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pUser = Guid.NewGuid(), mUser = Guid.NewGuid(), pPatient = Guid.NewGuid(), mPatient = Guid.NewGuid();
            Seed(Pracnet(), new SecurityUser { GUID = pUser, MedinetUserGuid = mUser }, new Patient { GUID = pPatient, MedinetContactGuid = mPatient },
                new SecurityUserPatient { GUID = p, SecurityUserGUID = pUser, PatientGUID = pPatient });
            // The Medinet row starts with no user and an unrelated random patient, so the test can
            // see both values replaced.
            Seed(Medinet(), new TSecurityUser { userGUID = mUser, PracnetUserGuid = pUser }, new TPatient { ContactGUID = mPatient, PracnetContactGuid = pPatient },
                new TDoctorPatient { Guid = m, UserGuid = null, PatientGuid = Guid.NewGuid() });

            Assert.True(new LinkingUserPatientBusiness().LinkUserPatientInfo(Of<ILinkingUserPatient>(p), Of<ILinkingUserPatient>(m), true));
            SaveLinks();

            SecurityUserPatient pracnet = Pracnet().SecurityUserPatients.Single();
            TDoctorPatient medinet = Medinet().TDoctorPatients.Single();
            // Both Medinet references are rewritten to mUser and mPatient, the links of the
            // Pracnet user and patient. This replaces the random patient value.
            Assert.Equal(new Guid?[] { mUser, mPatient }, new[] { medinet.UserGuid, medinet.PatientGuid });
            // The Pracnet references keep their seeded values.
            Assert.Equal(new[] { pUser, pPatient }, new[] { pracnet.SecurityUserGUID, pracnet.PatientGUID });
            Assert.Equal(m, pracnet.MedinetUserPatientGuid);
            Assert.Equal(p, medinet.PracnetUserPatientGuid);
        }

        [Fact]
        public void LinkVaccineCodeInfo_MergesCodeAndVaccine()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            // The Pracnet vaccine is empty while its code is set.
            Seed(Pracnet(), new VaccineCode { GUID = p, Code = "FLU", Vaccine = "" });
            Seed(Clinic(), new CN_IMMUNISATION_CODE { IMMUNISATIONCODEGUID = m, HIC_CODE = "INFLU", TYPE = "Influenza" });

            Assert.True(new LinkingVaccineCodeBusiness().LinkVaccineCodeInfo(Of<ILinkingVaccineCode>(p), Of<ILinkingVaccineCode>(m), true));
            SaveLinks();

            VaccineCode pracnet = Pracnet().VaccineCodes.Single();
            CN_IMMUNISATION_CODE medinet = Clinic().CN_IMMUNISATION_CODE.Single();
            // Code follows Pracnet, and the empty vaccine takes the Medinet TYPE.
            Assert.Equal(new[] { "FLU", "Influenza" }, new[] { pracnet.Code, pracnet.Vaccine });
            // On the Clinic() record, the merged code lands in HIC_CODE and the vaccine in TYPE.
            Assert.Equal(new[] { "FLU", "Influenza" }, new[] { medinet.HIC_CODE, medinet.TYPE });
            Assert.Equal(m, pracnet.MedinetVaccineCodeGuid);
            Assert.Equal(p, medinet.PracnetVaccineCodeGuid);
        }

        // The rules the jobs rest on.

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CheckLinkPatientExist_LooksInTheOtherSystem(bool isWorkingWithPracnet)
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            Seed(Pracnet(), new Patient { GUID = p });
            Seed(Medinet(), new TPatient { ContactGUID = m });
            // The flag is assigned through the type, so it is static state that this test changes
            // for everything that runs after it.
            DatabaseConnectionManagement.IsWorkingWithPracnet = isWorkingWithPracnet;
            LinkingPatientBusiness business = new LinkingPatientBusiness();

            // With the flag true, the Medinet GUID m is found and the Pracnet GUID p is not, so
            // Medinet is searched. With the flag false the results swap and Pracnet is searched.
            Assert.Equal(isWorkingWithPracnet, business.CheckLinkPatientExist(m));
            Assert.Equal(!isWorkingWithPracnet, business.CheckLinkPatientExist(p));
            // A null id yields false for either flag value.
            Assert.False(business.CheckLinkPatientExist(null));
        }

        [Fact]
        public void MixValue_String_TakesTheWinnerElseTheOtherSideWhenNullOrEmpty()
        {
            // Pracnet wins and both values are filled, so the first argument is returned.
            Assert.Equal("pracnet", DatabaseConnectionManagement.MixValue("pracnet", "medinet", true));
            // Medinet wins, so the second argument is returned.
            Assert.Equal("medinet", DatabaseConnectionManagement.MixValue("pracnet", "medinet", false));
            // The winning Pracnet value is null, so the Medinet one is used.
            Assert.Equal("medinet", DatabaseConnectionManagement.MixValue(null, "medinet", true));
            // The winning Medinet value is empty, so the Pracnet one is used. For strings, empty
            // counts the same as null.
            Assert.Equal("pracnet", DatabaseConnectionManagement.MixValue("pracnet", "", false));
        }

        [Fact]
        public void MixValue_Object_TakesTheWinnerElseTheOtherSideWhenNullAndKeepsItsType()
        {
            // The result keeps the exact byte type of the boxed input, so callers can unbox it as
            // a byte.
            Assert.IsType<byte>(DatabaseConnectionManagement.MixValue((object)(byte)2, (object)(byte)5, true));
            Assert.Equal((byte)2, DatabaseConnectionManagement.MixValue((object)(byte)2, (object)(byte)5, true));
            // Medinet wins, so 5 is returned.
            Assert.Equal((byte)5, DatabaseConnectionManagement.MixValue((object)(byte)2, (object)(byte)5, false));
            // The winning Medinet value is null, so the Pracnet 2 is used.
            Assert.Equal((byte)2, DatabaseConnectionManagement.MixValue((object)(byte)2, null, false));
        }

        [Fact]
        public void LinkSecurityUserInfo_MedinetWins_TakesMedinetValuesAndDropsTheLimitedPatientsRole()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pContact = Guid.NewGuid(), mContact = Guid.NewGuid(), role = Guid.NewGuid();
            // The Pracnet user has a full name and access type 2, but no contact set.
            Seed(Pracnet(), new Employee { GUID = pContact, MedinetContactGuid = mContact },
                new SecurityUser { GUID = p, UserName = "jsmith", FullName = "Jo Smith", AccessPatientsType = 2 });
            // The Medinet user has an empty full name, access type 0, the contact mContact, and an
            // existing row for the Limited Patients role.
            Seed(Medinet(), new TDocStaff { ContactGUID = mContact, PracnetContactGuid = pContact }, new TSecurityRole { roleGUID = role, role_name = "Limited Patients" },
                new TSecurityUser { userGUID = m, user_name = "john", user_full_name = "", AccessPatientsType = 0, referGUID = mContact },
                new TSecurityUserRole { user_roleGUID = Guid.NewGuid(), userGUID = m, roleGUID = role });

            // False makes Medinet the winning side.
            Assert.True(new LinkingUserBusiness().LinkSecurityUserInfo(Of<ILinkingSecurityUser>(p), Of<ILinkingSecurityUser>(m), false));
            SaveLinks();

            SecurityUser pracnet = Pracnet().SecurityUsers.Single();
            TSecurityUser medinet = Medinet().TSecurityUsers.Single();
            // User name and access type follow Medinet, and the empty Medinet full name falls back
            // to Pracnet.
            Assert.Equal(new object[] { "john", "Jo Smith", (byte)0 }, new object[] { pracnet.UserName, pracnet.FullName, pracnet.AccessPatientsType });
            Assert.Equal(new object[] { "john", "Jo Smith", (byte)0 }, new object[] { medinet.user_name, medinet.user_full_name, medinet.AccessPatientsType });
            // The Medinet referGUID mContact is translated through the staff record's
            // PracnetContactGuid to pContact. It is set on Pracnet, which had no contact.
            Assert.Equal(pContact, pracnet.ContactGUID);
            // With the merged access type 0, the existing Limited Patients row is removed. The
            // role row therefore follows the merged access type both ways.
            Assert.Empty(Medinet().TSecurityUserRoles);
        }

        [Fact]
        public void LinkPatientRelationshipInfo_RelativeNotLinkedYet_ReturnsFalseAndLinksNothing()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pPatient = Guid.NewGuid(), mPatient = Guid.NewGuid(), pRelative = Guid.NewGuid();
            // The patient is linked, but the relative has no MedinetContactGuid.
            Seed(Pracnet(), new Patient { GUID = pPatient, MedinetContactGuid = mPatient }, new Patient { GUID = pRelative },
                new FamilyRelationship { GUID = p, Relationship = "Mother", PatientGUID = pPatient, RelativeGUID = pRelative });
            Seed(Medinet(), new TPatient { ContactGUID = mPatient, PracnetContactGuid = pPatient }, new TRelative { GUID = m });

            // The link is expected to fail because the relative cannot be translated.
            Assert.False(new LinkingPatientRelationshipBusiness().LinkPatientRelationshipInfo(Of<ILinkingPatientRelationship>(p), Of<ILinkingPatientRelationship>(m), true));
            SaveLinks();

            Assert.Null(Pracnet().FamilyRelationships.Single().MedinetPatientRelationshipGuid);
            // Nothing is partly applied. The Medinet patient reference stays null even though the
            // patient alone could be translated, and no cross-reference is written.
            Assert.Equal(new Guid?[] { null, null }, new[] { Medinet().TRelatives.Single().PatientGUID, Medinet().TRelatives.Single().PracnetPatientRelationshipGuid });
        }

        [Fact]
        public void LinkReferralRequestInfo_PatientNotLinkedYet_ReturnsFalseAndLinksNothing()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid(), pPatient = Guid.NewGuid();
            // The Pracnet patient has no Medinet link.
            Seed(Pracnet(), new Patient { GUID = pPatient }, new ReferralRequest { GUID = p, ReferralPeriod = "12", PatientGUID = pPatient });
            Seed(Medinet(), new TReferralDetail { ReferGUID = m, ReferralPeriod = "6 mths" });

            // The contracts carry only the GUIDs.
            Assert.False(new LinkingReferalRequestBusiness().LinkReferralRequestInfo(
                Contract.Of<ILinkingReferalRequest>(new { RefRequestGUID = p }), Contract.Of<ILinkingReferalRequest>(new { RefRequestGUID = m }), true));
            SaveLinks();

            Assert.Null(Pracnet().ReferralRequests.Single().MedinetRefRequestGuid);
            // The Medinet period keeps its seeded text, so no merged value is written when the
            // link fails.
            Assert.Equal("6 mths", Medinet().TReferralDetails.Single().ReferralPeriod);
        }

        [Fact]
        public void LinkVaccineCodeInfo_PracnetRecordMissing_ReturnsFalseAndLinksNothing()
        {
            Guid m = Guid.NewGuid();
            // Only the Clinic() record exists.
            Seed(Clinic(), new CN_IMMUNISATION_CODE { IMMUNISATIONCODEGUID = m, HIC_CODE = "INFLU" });

            // The Pracnet contract's fresh GUID matches no record, so the link returns false.
            Assert.False(new LinkingVaccineCodeBusiness().LinkVaccineCodeInfo(Of<ILinkingVaccineCode>(Guid.NewGuid()), Of<ILinkingVaccineCode>(m), true));
            SaveLinks();

            // No cross-reference is written back to the Clinic() record.
            Assert.Null(Clinic().CN_IMMUNISATION_CODE.Single().PracnetVaccineCodeGuid);
        }
    }
}
