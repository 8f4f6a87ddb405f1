/*
 * Tests that the configuration sync copies Clinic parameter rows between the Pracnet and Medinet
 * databases and, for ReferralNet, also copies the config file and certificate between their shared
 * folders. Further tests cover the XML password handling of InvestigationConfig, certificate
 * loading, and the errors raised for bad shared paths. The sync tests seed rows through the base
 * class's Seed with the P and M helpers and run one business call. Most then read each whole
 * Clinic table back as a Parameter-to-Value dictionary, so an extra or missing row fails the test.
 * Folders are built under the base class's Folder with Share, and the certificate tests make a
 * real PKCS#12 file with Pkcs12.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Talmevik.LinkingMedinetAdapterBusiness;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterCore.Domains;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Xunit;

namespace Talmevik.LinkingMedinetAdapter.Tests
{
    // Configuration sync: Clinic parameters (and, for ReferralNet, the shared files) copied between Pracnet and Medinet.
    public class ConfigurationTests : LinkingTest
    {
        /// <summary>
        /// The sync tests expect this file name in the root of each share; the InvestigationConfig
        /// test reuses it as its own file name.
        /// </summary>
        private const string Config = "GlobalInvestigationConfig.config";

        [Fact]
        public void UpdatePatientPortalConfigInfo_CopiesPracnetParametersToMedinetAndAddsMissingOnes()
        {
            // Pracnet holds both portal parameters and Medinet holds a stale PPBaseURL plus one
            // parameter Pracnet lacks. The expected result is the union of the three names, with
            // Pracnet's value winning for the shared PPBaseURL.
            Seed(Pracnet(), P("UsePPIntegration", "True"), P("PPBaseURL", "https://portal.example"));
            Seed(Medinet(), M("PPBaseURL", "https://old.example"), M("EnableConfirmOnlinePatientNotification", "False"));

            Assert.True(new LinkingPatientPortalConfigurationBusiness().UpdatePatientPortalConfigInfo());

            Dictionary<string, string> expected = new Dictionary<string, string>
            {
                { "EnableConfirmOnlinePatientNotification", "False" }, { "PPBaseURL", "https://portal.example" }, { "UsePPIntegration", "True" }
            };
            Assert.Equal(expected, MedinetValues());
            // Pracnet must match too, so the Medinet-only EnableConfirmOnlinePatientNotification
            // is added to Pracnet as well; both tables end identical.
            Assert.Equal(expected, PracnetValues());
        }

        [Fact]
        public void UpdateLifeCardConfigInfo_FromMedinet_CopiesMedinetParametersToPracnetAndAddsMissingOnes()
        {
            // Setting the static flag to false makes this run go from Medinet, as the expected
            // values show: Medinet's LCStagingBaseURL replaces Pracnet's.
            DatabaseConnectionManagement.IsWorkingWithPracnet = false;
            Seed(Medinet(), M("UseLifeCard", "True"), M("LCStagingBaseURL", "https://staging.example"));
            Seed(Pracnet(), P("LCStagingBaseURL", "https://old.example"), P("UseOptOutLCRegistration", "False"));

            Assert.True(new LinkingLifeCardConfigurationBusiness().UpdateLifeCardConfigInfo());

            Dictionary<string, string> expected = new Dictionary<string, string>
            {
                { "LCStagingBaseURL", "https://staging.example" }, { "UseLifeCard", "True" }, { "UseOptOutLCRegistration", "False" }
            };
            Assert.Equal(expected, PracnetValues());
            Assert.Equal(expected, MedinetValues());
        }

        [Fact]
        public void UpdateReferralNetConfigInfo_CopiesParametersConfigAndCertificateToMedinet()
        {
            string pracnetShare = Share("pracnet"), medinetShare = Share("medinet");
            // Share with a nested name creates both folder levels. The certificate sits in the
            // Pracnet share's RefnetCerts folder, and its full path is what
            // ReferralNetCertFilePath holds.
            string cert = Path.Combine(Share("pracnet/RefnetCerts"), "clinic.p12");
            File.WriteAllText(cert, "certificate");
            File.WriteAllText(Path.Combine(pracnetShare, Config), "<config from pracnet/>");
            Seed(Pracnet(), P("SharedStoragePath", pracnetShare), P("ReferralNetUserName", "clinic"), P("ReferralNetCertFilePath", cert), P("ArgusURI", "https://argus.example"));
            // The Medinet share is named by General_DocumentPath, while Pracnet's is named by
            // SharedStoragePath.
            Seed(Medinet(), M("General_DocumentPath", medinetShare), M("ReferralNetUserName", "old"), M("ArgusPassword", "stale"));

            Assert.True(new LinkingReferralNetConfigBusiness().UpdateReferralNetConfigInfo());

            Dictionary<string, string> medinet = MedinetValues();
            string medinetCert = Path.Combine(medinetShare, "RefnetCerts", "clinic.p12");
            Assert.Equal("clinic", medinet["ReferralNetUserName"]);
            Assert.Equal("https://argus.example", medinet["ArgusURI"]);
            // The path is not copied as text: it is rebased to the same file name under the
            // Medinet share, for example medinet/RefnetCerts/clinic.p12.
            Assert.Equal(medinetCert, medinet["ReferralNetCertFilePath"]);
            Assert.Equal("", medinet["ArgusPassword"]); // missing on Pracnet: emptied on Medinet
            // The content is not InvestigationConfig XML, so this passes only if the file is
            // copied as it stands rather than loaded and saved again.
            Assert.Equal("<config from pracnet/>", File.ReadAllText(Path.Combine(medinetShare, Config)));
            Assert.Equal("certificate", File.ReadAllText(medinetCert));
        }

        [Fact]
        public void MergeReferralNetConfig_OnlyMedinetHasTheConfigFile_CopiesMedinetToPracnet()
        {
            string pracnetShare = Share("pracnet"), medinetShare = Share("medinet");
            string cert = Path.Combine(Share("medinet/RefnetCerts"), "clinic.p12");
            File.WriteAllText(cert, "certificate");
            // Here only Medinet's share holds the config file, so the direction flips to Medinet
            // to Pracnet.
            File.WriteAllText(Path.Combine(medinetShare, Config), "<config from medinet/>");
            Seed(Pracnet(), P("SharedStoragePath", pracnetShare), P("ReferralNetURI", "https://old.example"));
            Seed(Medinet(), M("General_DocumentPath", medinetShare), M("ReferralNetURI", "https://services.referralnet.com.au"), M("ReferralNetCertFilePath", cert));

            Assert.True(new LinkingReferralNetConfigBusiness().MergeReferralNetConfig());

            Dictionary<string, string> pracnet = PracnetValues();
            string pracnetCert = Path.Combine(pracnetShare, "RefnetCerts", "clinic.p12");
            Assert.Equal("https://services.referralnet.com.au", pracnet["ReferralNetURI"]);
            // As in the Pracnet-to-Medinet case, the certificate path is rebased into the
            // receiving share, here pracnet/RefnetCerts/clinic.p12.
            Assert.Equal(pracnetCert, pracnet["ReferralNetCertFilePath"]);
            Assert.Equal("<config from medinet/>", File.ReadAllText(Path.Combine(pracnetShare, Config)));
            Assert.Equal("certificate", File.ReadAllText(pracnetCert));
        }

        [Fact]
        public void MergeReferralNetConfig_NeitherHasTheConfigFile_CopiesMedinetParametersToPracnet()
        {
            // No config file exists on either side and no certificate is named.
            string pracnetShare = Share("pracnet"), medinetShare = Share("medinet");
            Seed(Pracnet(), P("SharedStoragePath", pracnetShare));
            Seed(Medinet(), M("General_DocumentPath", medinetShare), M("ReferralNetURI", "https://services.referralnet.com.au"));

            Assert.True(new LinkingReferralNetConfigBusiness().MergeReferralNetConfig());

            Assert.Equal("https://services.referralnet.com.au", PracnetValues()["ReferralNetURI"]);
            // Parameters still flow from Medinet, but no config file is created in the Pracnet
            // share.
            Assert.False(File.Exists(Path.Combine(pracnetShare, Config)));
        }

        [Fact]
        public void InvestigationConfig_ReadsTheOldPlainPasswordsButSavesOnlyTheEncryptedOnes()
        {
            string file = Path.Combine(Folder, Config);
            // This is the older file form, with the plain ClinicPassword and CertPassword next to
            // an encrypted value.
            File.WriteAllText(file, "<InvestigationConfig><InvestigationDetails><InvestigationDetail><Provider>ReferralNet</Provider>"
                + "<ClinicUsername>clinic</ClinicUsername><ClinicPassword>clinic-pass</ClinicPassword><CertPassword>cert-pass</CertPassword>"
                + "<PasswordEncrypted>x1</PasswordEncrypted></InvestigationDetail></InvestigationDetails></InvestigationConfig>");

            InvestigationConfig config = InvestigationConfig.Load(file);
            // Passing false adds nothing. The file already holds a ReferralNet entry, so the
            // result is not null.
            InvestigationDetail detail = config.GetDetail(PROVIDERS.ReferralNet, false);
            Assert.Equal(new[] { "clinic-pass", "cert-pass" }, new[] { detail.ClinicPassword, detail.CertPassword });
            config.Save(file);

            string saved = File.ReadAllText(file);
            Assert.Contains("<ClinicUsername>clinic</ClinicUsername>", saved);
            Assert.Contains("<PasswordEncrypted>x1</PasswordEncrypted>", saved);
            // Both plain values end in -pass, so this one check proves that Save dropped both of
            // them.
            Assert.DoesNotContain("-pass", saved);
        }

        [Fact]
        public void GetCerts_P12_ReturnsTheFileItselfAndNothingForAWrongPassword()
        {
            // The code writes its .cer next to fileName.ToLower() (a Windows habit), so the .p12 sits in an all-lowercase folder.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "linking-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                string p12 = Pkcs12(Path.Combine(folder, "clinic.p12"), "secret");
                LinkingReferralNetConfigBusiness business = new LinkingReferralNetConfigBusiness();

                // For a .p12 file, GetCerts returns the input path itself and writes no .cer
                // beside it. A wrong password gives an empty result rather than an exception.
                Assert.Equal(new[] { p12 }, business.GetCerts(p12, "secret"));
                Assert.False(File.Exists(Path.Combine(folder, "clinic.cer")));
                Assert.Empty(business.GetCerts(p12, "wrong"));
            }
            finally
            {
                // The folder lives outside the base class's Folder, so the test removes it itself,
                // even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void GetCerts_Psi_ReturnsTheWrittenCertificateFilesAndNothingForAWrongPassword()
        {
            // The upper-case .PSI extension still takes the PSI route, which writes certificate
            // files.
            string psi = Pkcs12(Path.Combine(Folder, "clinic.PSI"), "secret");
            LinkingReferralNetConfigBusiness business = new LinkingReferralNetConfigBusiness();

            // Pkcs12 puts exactly one certificate in the file, so exactly one written file is
            // expected, and it is not the input file.
            string written = Assert.Single(business.GetCerts(psi, "secret"));
            Assert.True(File.Exists(written));
            Assert.NotEqual(psi, written);
            Assert.Empty(business.GetCerts(psi, "wrong"));
        }

        [Theory]
        [InlineData(null, "medinet", "Pracnet Shared Path: Cannot find SharedStoragePath")]
        [InlineData("nowhere", "medinet", "Pracnet Shared Path: SharedStoragePath: '{0}' is invalid")]
        [InlineData("pracnet", "", "Medinet Shared Path: General_DocumentPath is empty")]
        public void SharedPathSettings_MissingEmptyOrInvalid_ThrowTheirMessage(string pracnet, string medinet, string message)
        {
            // Both shares exist, so each row fails only on the one setting that row breaks.
            Share("pracnet");
            Share("medinet");
            // Null and empty values pass through unchanged, so string.Format at the end gets that
            // same value and has no {0} to fill in those rows.
            string pracnetPath = string.IsNullOrEmpty(pracnet) ? pracnet : Path.Combine(Folder, pracnet);
            if (pracnet != null)
            {
                Seed(Pracnet(), P("SharedStoragePath", pracnetPath));
            }
            Seed(Medinet(), M("General_DocumentPath", string.IsNullOrEmpty(medinet) ? medinet : Path.Combine(Folder, medinet)));

            // Assert.Throws matches the exact type, so a subclass of Exception would fail the
            // test.
            Exception ex = Assert.Throws<Exception>(() => new LinkingReferralNetConfigBusiness().UpdateReferralNetConfigInfo());

            Assert.Equal(string.Format(message, pracnetPath), ex.Message);
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists and returns the full path
        /// either way, so calling Share again is harmless.
        /// </summary>
        private string Share(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Folder, name)).FullName;
        }

        /// <summary>
        /// Makes a self-signed ECDSA certificate, valid from a day ago to a year ahead, and writes
        /// it with its private key as a password-protected PKCS#12 file. It returns the path so a
        /// caller can use the call inline.
        /// </summary>
        private static string Pkcs12(string file, string password)
        {
            using (ECDsa key = ECDsa.Create())
            {
                CertificateRequest request = new CertificateRequest("CN=ReferralNet Test", key, HashAlgorithmName.SHA256);
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    File.WriteAllBytes(file, certificate.Export(X509ContentType.Pkcs12, password));
                }
            }
            return file;
        }

        /// <summary>
        /// P and M build rows that are not yet saved; Seed stores them in the given context.
        /// </summary>
        private static PracnetClinic P(string parameter, string value)
        {
            return new PracnetClinic { Parameter = parameter, Value = value };
        }

        private static MedinetClinic M(string parameter, string value)
        {
            return new MedinetClinic { Parameter = parameter, Value = value };
        }

        /// <summary>
        /// Parameter is the Clinic table's key, so ToDictionary meets no duplicate names here.
        /// </summary>
        private static Dictionary<string, string> PracnetValues()
        {
            using (PracnetContext context = Pracnet())
            {
                return context.PracnetClinics.ToDictionary(c => c.Parameter, c => c.Value);
            }
        }

        private static Dictionary<string, string> MedinetValues()
        {
            using (MedinetContext context = Medinet())
            {
                return context.MedinetClinics.ToDictionary(c => c.Parameter, c => c.Value);
            }
        }
    }
}
