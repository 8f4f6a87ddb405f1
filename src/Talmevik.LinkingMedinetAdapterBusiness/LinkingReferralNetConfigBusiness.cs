/*
 * Keeps the ReferralNet and Argus settings in step between two clinic parameter stores, the
 * Pracnet and Medinet databases, and copies the matching config and certificate files between
 * their shared folders. The public entry points resolve both shared paths first, then pick a
 * direction and run it. Each direction copies the parameters key by key, saves the target context,
 * copies GlobalInvestigationConfig.config, and then copies the certificate file into the target's
 * RefnetCerts folder. Parameter names are matched without regard to case. Both public entry points
 * close the shared connection in a finally block, whether they succeed or throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterUtils;
using Talmevik.LinkingMedinetAdapterCore.Domains;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// Every database access goes through the static DatabaseConnectionManagement, so this class
    /// holds no connection of its own. Its only state is the fixed key lists and path key names set
    /// up at construction.
    /// </summary>
    public class LinkingReferralNetConfigBusiness : ILinkingReferralNetConfigBusiness
    {
        /// <summary>
        /// These parameter names are copied as one group whenever a direction is run. Each name
        /// appears once, so each target row is created or updated at most once before the save.
        /// </summary>
        private List<string> ReferralNetKeys;
        /// <summary>
        /// Argus parameter names are copied in the same pass as the ReferralNet keys, after them
        /// and before the single save.
        /// </summary>
        private List<string> ArgusKeys;
        /// <summary>
        /// This Pracnet parameter holds the shared folder path. GetPracnetSharedPath requires that
        /// folder to exist.
        /// </summary>
        private string PracnetSharedPathKey = "SharedStoragePath";
        /// <summary>
        /// This Medinet parameter holds the Medinet shared folder path. GetMedinetSharedPath checks
        /// it in the same way.
        /// </summary>
        private string MedinetSharedPathKey = "General_DocumentPath";
        public LinkingReferralNetConfigBusiness()
        {
            ReferralNetKeys = new List<string>();
            ReferralNetKeys.Add("ReferralNetURI");
            ReferralNetKeys.Add("ReferralNetUserName");
            ReferralNetKeys.Add("ReferralNetPassword");
            ReferralNetKeys.Add("ReferralNetOrganisation");
            ReferralNetKeys.Add("ReferralNetAdminUserName");
            ReferralNetKeys.Add("ReferralNetAdminPassword");
            ReferralNetKeys.Add("ReferralNetCertFilePath");
            ReferralNetKeys.Add("ReferralNetCertPassword");
            ReferralNetKeys.Add("ReferralNetIntegration");
            ReferralNetKeys.Add("ReferralNetIntervalAutoUpdate");
            ReferralNetKeys.Add("ReferralNetLimitTotalRecords");

            ArgusKeys = new List<string>();
            ArgusKeys.Add("ArgusURI");
            ArgusKeys.Add("ArgusUserName");
            ArgusKeys.Add("ArgusPassword");
            ArgusKeys.Add("ArgusIntegration");
        }
        /// <summary>
        /// Closes the shared static connection, so any later database work has to be done on a
        /// connection opened again elsewhere.
        /// </summary>
        private void CloseConnection()
        {
            DatabaseConnectionManagement.CloseConnection();
        }

        /// <summary>
        /// Chooses a direction from one service key and then copies every key in keys. If only
        /// Pracnet has a non-blank value for serviceKey, values go to Medinet. If only Medinet has
        /// one, or both have one, values go to Pracnet. If neither has one, nothing is changed.
        /// Only the context that was written to is saved.
        /// </summary>
        private void MergeService(string pracnetSharedPath, string medinetSharedPath, string serviceKey, List<string> keys)
        {
            PracnetClinic pracnetClinic = 
                DatabaseConnectionManagement.PracnetContext.PracnetClinics.
                    Where(c => c.Parameter.ToLower() == serviceKey.ToLower()).FirstOrDefault();
            MedinetClinic medinetClinic =
                DatabaseConnectionManagement.MedinetContext.MedinetClinics.
                    Where(c => c.Parameter.ToLower() == serviceKey.ToLower()).FirstOrDefault();
            // A missing row and a blank value both count as empty here, so a row that holds only
            // whitespace will not decide the direction.
            string pracnetValue = (pracnetClinic != null && !string.IsNullOrWhiteSpace(pracnetClinic.Value)) ? pracnetClinic.Value : string.Empty;
            string medinetValue = (medinetClinic != null && !string.IsNullOrWhiteSpace(medinetClinic.Value)) ? medinetClinic.Value : string.Empty;

            if (pracnetValue == string.Empty && medinetValue == string.Empty)
            {
                return;
            }

            if (pracnetValue != string.Empty && medinetValue == string.Empty)
            {
                //Update from Pracnet to Medinet
                foreach (string key in keys)
                {
                    UpdateParamFromPracnet2Medinet(key, medinetSharedPath);
                }
                DatabaseConnectionManagement.MedinetContext.SaveChanges();
            }
            else if (pracnetValue == string.Empty && medinetValue != string.Empty)
            {
                //Update from Medinet to Pracnet
                foreach (string key in keys)
                {
                    UpdateParamFromMedinet2Pracnet(key, pracnetSharedPath);
                }
                DatabaseConnectionManagement.PracnetContext.SaveChanges();
            }
            else
            {
                // When both sides hold a value, Medinet wins, the same as the Medinet-only branch.
                foreach (string key in keys)
                {
                    UpdateParamFromMedinet2Pracnet(key, pracnetSharedPath);
                }
                DatabaseConnectionManagement.PracnetContext.SaveChanges();
            }
        }

        /// <summary>
        /// Reads a certificate file and returns a list that is empty on failure. An empty list
        /// comes back when the file is missing, when the extension is neither .psi nor .p12, when a
        /// .p12 conversion leaves no .cer behind, or when any exception is thrown.
        /// </summary>
        public List<string> GetCerts(string fileName, string password)
        {
            if (!File.Exists(fileName))
            {
                return new List<string>();
            }

            try
            {
                // The extension is upper-cased, so ".psi", ".Psi" and ".PSI" all match the same
                // case.
                string extension = Path.GetExtension(fileName).ToUpper();
                switch (extension)
                {
                    case ".PSI":
                        return CertificateGenerator.BouncyCastleCertificate.
                            GetCertFromPSI(fileName, X509ContentType.Pfx, password);
                    case ".P12":
                        // The .cer name is built from the lower-cased path. For example,
                        // "D:\Certs\Clinic.P12" gives "d:\certs\clinic.cer".
                        string certFileName = fileName.ToLower().Replace(".p12", ".cer");
                        CertificateGenerator.BouncyCastleCertificate.ConvertP12ToCer(fileName, password, certFileName);
                        // The .cer file is only a by-product of the conversion. It is deleted at
                        // once, and the original .p12 path is returned, so a file that converts
                        // counts as a certificate that the password opens.
                        if (File.Exists(certFileName))
                        {
                            File.Delete(certFileName);
                            return new List<string>() { fileName };
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
            }
            return new List<string>();
        }

        #region Convert to config file in Pracnet server
        /// <summary>
        /// Moves ReferralNet settings out of an old config file into Pracnet parameters. It works
        /// only when the ReferralNet detail has a non-blank ClinicUsername. The fields are cleared
        /// and saved back to the file at the end, so a second run finds a blank username and does
        /// nothing.
        /// </summary>
        private void ConvertOldConfig2NewConfig(string configFileName, string sharedPath)
        {
            InvestigationConfig investigationConfig = InvestigationConfig.Load(configFileName);
            
            if (investigationConfig == null)
            {
                return;
            }

            // If the file holds no ReferralNet detail, the method stops and nothing is written.
            InvestigationDetail investigationDetail = investigationConfig.GetDetail(PROVIDERS.ReferralNet, true);
            
            if (investigationDetail == null)
            {
                return;
            }

            if (!String.IsNullOrWhiteSpace(investigationDetail.ClinicUsername))
            {
                string oldConvertedConfigFile = Path.Combine(sharedPath, "GlobalInvestigationConfig.config");
                string oldConfigFileBackup = Path.Combine(sharedPath, "GlobalInvestigationConfig.bak");
                // The backup is taken from the config inside sharedPath, which need not be
                // configFileName. File.Copy throws if that source file is missing, and the throw
                // stops the conversion before any parameter is written.
                File.Copy(oldConvertedConfigFile, oldConfigFileBackup, true);
                UpdateParamToPracnetDb("Specialty", investigationDetail.Specialty);
                UpdateParamToPracnetDb("ReferralNetOrganisation", investigationDetail.Organisation);
                UpdateParamToPracnetDb("ReferralNetUserName", investigationDetail.ClinicUsername);
                UpdateParamToPracnetDb("ReferralNetPassword", investigationDetail.ClinicPassword);
                // Numbers and booleans are stored in their ToString form. For example, an interval
                // of 30 is stored as "30" and ServiceEnabled true as "True".
                UpdateParamToPracnetDb("ReferralNetIntervalAutoUpdate", investigationDetail.UpdatingInterval.ToString());
                UpdateParamToPracnetDb("ReferralNetLimitTotalRecords", investigationDetail.MaxRecordMatchingNum.ToString());
                UpdateParamToPracnetDb("ReferralNetIntegration", investigationDetail.ServiceEnabled.ToString());
                UpdateParamToPracnetDb("ReferralNetCertPassword", investigationDetail.CertPassword);
                // If the nullable time has no value, the parameter is written as null rather than
                // as an empty string.
                string lastUpdate = (investigationDetail.RefDocInfoLastUpdatedTime == null) ? null : investigationDetail.RefDocInfoLastUpdatedTime.Value.ToString();
                UpdateParamToPracnetDb("RefDocInfoLastUpdatedTime", lastUpdate);
                // IsStagingEnv picks which fixed pair of URI and admin password is written. These
                // two values are not read from the old file.
                if (investigationDetail.IsStagingEnv)
                {
                    UpdateParamToPracnetDb("ReferralNetURI", "https://staging.referralnet.com.au:9443");
                    UpdateParamToPracnetDb("ReferralNetAdminPassword", "<STAGING_ADMIN_PASSWORD>");
                }
                else
                {
                    UpdateParamToPracnetDb("ReferralNetURI", "https://services.referralnet.com.au");
                    UpdateParamToPracnetDb("ReferralNetAdminPassword", "<ADMIN_PASSWORD>");
                }

                #region Process Cert file
                if (!string.IsNullOrEmpty(investigationDetail.ImportedCertificatePath)
                    && File.Exists(investigationDetail.ImportedCertificatePath))
                {
                    List<string> certs = GetCerts(investigationDetail.ImportedCertificatePath, investigationDetail.CertPassword);
                    // A certificate path that exists but cannot be read with the stored password
                    // stops the conversion. The throw comes before SaveChanges, so the parameter
                    // changes made so far are not saved by this method.
                    if (certs.Count <= 0)
                    {
                        throw new Exception("ConvertOldConfig2NewConfig: Certificate file and password is not matching.");
                    }
                    foreach (string cert in certs)
                    {
                        string refnetCertsFolder = Path.Combine(sharedPath, "RefnetCerts");
                        if (!Directory.Exists(refnetCertsFolder))
                        {
                            Directory.CreateDirectory(refnetCertsFolder);
                        }
                        string newConvertedCertFile = Path.Combine(refnetCertsFolder, Path.GetFileName(cert));
                        File.Copy(cert, newConvertedCertFile, true);
                        // If more than one certificate is returned, each one overwrites this
                        // parameter, and the last one is kept.
                        UpdateParamToPracnetDb("ReferralNetCertFilePath", newConvertedCertFile);
                    }
                }
                #endregion

                // Pracnet is saved before the old file is cleared. If the save throws, the file
                // keeps its values and the conversion can run again.
                DatabaseConnectionManagement.PracnetContext.SaveChanges();

                // Every detail in the file is cleared, not only the ReferralNet one. The old
                // settings then stay only in the database and in the .bak copy.
                foreach (InvestigationDetail detail in investigationConfig.InvestigationDetails)
                {
                    detail.Specialty = null;
                    detail.ImportedCertificatePath = null;
                    detail.Organisation = null;
                    detail.RefDocInfoLastUpdatedTime = null;
                    detail.ClinicUsername = null;
                    detail.ServiceBaseURL = null;
                    detail.UpdatingInterval = 0;
                    detail.MaxRecordMatchingNum = 0;
                    detail.PasswordEncrypted = null;
                    detail.CertPasswordEncrypted = null;
                    detail.ServiceEnabled = false;
                    detail.IsStagingEnv = false;
                }

                investigationConfig.Save(configFileName);
            }
        }

        /// <summary>
        /// Upserts one Pracnet parameter, matched without regard to case. A new row is added to the
        /// context with the exact key given. Nothing is saved here, so the caller must call
        /// SaveChanges.
        /// </summary>
        private void UpdateParamToPracnetDb(string key, string value)
        {
            PracnetClinic pracClinic = DatabaseConnectionManagement.PracnetContext.PracnetClinics
                .Where(c => c.Parameter.ToLower() == key.ToLower())
                .FirstOrDefault();

            if (pracClinic == null)
            {
                pracClinic = new PracnetClinic();
                pracClinic.Parameter = key;
                pracClinic.Value = value;
                DatabaseConnectionManagement.PracnetContext.PracnetClinics.Add(pracClinic);
            }
            else
            {
                pracClinic.Value = value;
            }
        }
        #endregion

        /// <summary>
        /// Picks a direction from which side already has GlobalInvestigationConfig.config. Only
        /// when the file exists on the Pracnet side alone do values go from Pracnet to Medinet.
        /// Every other case, including both files present or neither, goes from Medinet to Pracnet.
        /// </summary>
        public bool MergeReferralNetConfig()
        {
            try
            {
                // Both paths are resolved before anything is written. A missing or invalid shared
                // folder on either side throws before any copy starts.
                string pracnetSharedPath = GetPracnetSharedPath();
                string medinetSharedPath = GetMedinetSharedPath();

                string configPracnetFile = Path.Combine(pracnetSharedPath, "GlobalInvestigationConfig.config");
                string configMedinetFile = Path.Combine(medinetSharedPath, "GlobalInvestigationConfig.config");

                if (File.Exists(configPracnetFile) && !File.Exists(configMedinetFile))
                {
                    UpdateReferralNetConfigFromPracnet2Medinet(pracnetSharedPath, medinetSharedPath);
                }
                else if (!File.Exists(configPracnetFile) && File.Exists(configMedinetFile))
                {
                    UpdateReferralNetConfigFromMedinet2Pracnet(pracnetSharedPath, medinetSharedPath);
                }
                else
                {
                    //Default is update to Pracnet
                    UpdateReferralNetConfigFromMedinet2Pracnet(pracnetSharedPath, medinetSharedPath);
                }
                
                return true;

            }
            catch (Exception e)
            {
                // The caught exception is thrown again, so callers see each failure. The finally
                // block still closes the connection.
                throw e;
            }
            finally
            {
                this.CloseConnection();
            }
        }
        /// <summary>
        /// Returns the Pracnet shared folder. It throws with a separate message when the parameter
        /// is missing, when it is blank or whitespace, or when it names a folder that does not
        /// exist.
        /// </summary>
        private string GetPracnetSharedPath()
        {
            PracnetClinic clinic = DatabaseConnectionManagement.PracnetContext.PracnetClinics
                .Where(c => c.Parameter.ToLower() == PracnetSharedPathKey.ToLower())
                .FirstOrDefault();
            if (clinic == null)
            {
                throw new Exception(String.Format("Pracnet Shared Path: Cannot find {0}", PracnetSharedPathKey));
            }
            if (String.IsNullOrWhiteSpace(clinic.Value))
            {
                throw new Exception(String.Format("Pracnet Shared Path: {0} is empty", PracnetSharedPathKey));
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(clinic.Value);
            if (!directoryInfo.Exists)
            {
                throw new Exception(String.Format("Pracnet Shared Path: {0}: '{1}' is invalid", PracnetSharedPathKey, clinic.Value));
            }

            return clinic.Value;
        }
        /// <summary>
        /// This is the Medinet counterpart of GetPracnetSharedPath, with the same three failure
        /// cases, checked against General_DocumentPath.
        /// </summary>
        private string GetMedinetSharedPath()
        {
            MedinetClinic clinic = DatabaseConnectionManagement.MedinetContext.MedinetClinics
                .Where(c => c.Parameter.ToLower() == MedinetSharedPathKey.ToLower())
                .FirstOrDefault();
            if (clinic == null)
            {
                throw new Exception(String.Format("Medinet Shared Path: Cannot find {0}", MedinetSharedPathKey));
            }
            if (String.IsNullOrWhiteSpace(clinic.Value))
            {
                throw new Exception(String.Format("Medinet Shared Path: {0} is empty", MedinetSharedPathKey));
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(clinic.Value);
            if (!directoryInfo.Exists)
            {
                throw new Exception(String.Format("Medinet Shared Path: {0}: '{1}' is invalid", MedinetSharedPathKey, clinic.Value));
            }

            return clinic.Value;
        }

        /// <summary>
        /// Makes Medinet match Pracnet. It does three things in order: saves the parameters, copies
        /// the config file, then copies the certificate. A failure in a later step leaves the
        /// earlier steps in place.
        /// </summary>
        private void UpdateReferralNetConfigFromPracnet2Medinet(string pracnetSharedPath, string medinetSharedPath)
        {
            foreach (string key in ReferralNetKeys)
            {
                UpdateParamFromPracnet2Medinet(key, medinetSharedPath);
            }
            foreach (string key in ArgusKeys)
            {
                UpdateParamFromPracnet2Medinet(key, medinetSharedPath);
            }
            // One save covers both key lists, so the Medinet rows are written together.
            DatabaseConnectionManagement.MedinetContext.SaveChanges();

            string srcFile = Path.Combine(pracnetSharedPath, "GlobalInvestigationConfig.config");
            string destFile = Path.Combine(medinetSharedPath, "GlobalInvestigationConfig.config");
            try
            {
                // The copy is skipped when both shared paths are the same apart from case, which
                // would otherwise copy the file onto itself. It is also skipped when there is no
                // source file. An existing target file is overwritten.
                if (srcFile.ToLower() != destFile.ToLower() && File.Exists(srcFile))
                {
                    File.Copy(srcFile, destFile, true);
                }
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Cannot copy {0} to {1}: {2}", srcFile, destFile, e.Message));
            }

            // The folder is created even when no certificate is copied into it.
            string medinetFolder2Update = Path.Combine(medinetSharedPath, "RefnetCerts");
            if (!Directory.Exists(medinetFolder2Update))
            {
                Directory.CreateDirectory(medinetFolder2Update);
            }
            // This reads the Pracnet value, which the parameter copy above does not change. So the
            // file copied here is the one named by the source, and the Medinet parameter already
            // points to the place it lands.
            PracnetClinic pracnetClinic =
                DatabaseConnectionManagement.PracnetContext.PracnetClinics.
                    Where(c => c.Parameter.ToLower() == "ReferralNetCertFilePath".ToLower()).FirstOrDefault();

            // A missing row, a null value or a path to a missing file all skip the copy without an
            // error.
            if (pracnetClinic != null && File.Exists(pracnetClinic.Value))
            {
                srcFile = pracnetClinic.Value;
                // This builds the same target path as UpdateParamFromPracnet2Medinet. For example,
                // "C:\Share\RefnetCerts\a.p12" with a Medinet path of "E:\Docs" goes to
                // "E:\Docs\RefnetCerts\a.p12".
                destFile = Path.Combine(medinetFolder2Update, Path.GetFileName(srcFile));
                try
                {
                    File.Copy(srcFile, destFile, true);
                }
                catch (Exception e)
                {
                    throw new Exception(String.Format("Cannot copy {0} to {1}: {2}", srcFile, destFile, e.Message));
                }
            }
        }
        /// <summary>
        /// This mirrors UpdateReferralNetConfigFromPracnet2Medinet with the two sides swapped.
        /// Pracnet parameters are made to match Medinet, then the config file and the certificate
        /// are copied into the Pracnet shared folder.
        /// </summary>
        private void UpdateReferralNetConfigFromMedinet2Pracnet(string pracnetSharedPath, string medinetSharedPath)
        {
            foreach (string key in ReferralNetKeys)
            {
                UpdateParamFromMedinet2Pracnet(key, pracnetSharedPath);
            }
            foreach (string key in ArgusKeys)
            {
                UpdateParamFromMedinet2Pracnet(key, pracnetSharedPath);
            }
            DatabaseConnectionManagement.PracnetContext.SaveChanges();

            string srcFile = Path.Combine(medinetSharedPath, "GlobalInvestigationConfig.config");
            string destFile = Path.Combine(pracnetSharedPath, "GlobalInvestigationConfig.config");
            try
            {
                if (srcFile.ToLower() != destFile.ToLower() && File.Exists(srcFile))
                {
                    File.Copy(srcFile, destFile, true);
                }
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Cannot copy {0} to {1}: {2}", srcFile, destFile, e.Message));
            }

            string pracnetFolder2Update = Path.Combine(pracnetSharedPath, "RefnetCerts");
            if (!Directory.Exists(pracnetFolder2Update))
            {
                Directory.CreateDirectory(pracnetFolder2Update);
            }
            MedinetClinic medinetClinic =
                DatabaseConnectionManagement.MedinetContext.MedinetClinics.
                    Where(c => c.Parameter.ToLower() == "ReferralNetCertFilePath".ToLower()).FirstOrDefault();

            // The source is the Medinet parameter. After the save it still names the original file
            // on the Medinet side, and that file is what gets copied.
            if (medinetClinic != null && File.Exists(medinetClinic.Value))
            {
                srcFile = medinetClinic.Value;
                destFile = Path.Combine(pracnetFolder2Update, Path.GetFileName(srcFile));
                try
                {
                    File.Copy(srcFile, destFile, true);
                }
                catch (Exception e)
                {
                    throw new Exception(String.Format("Cannot copy {0} to {1}: {2}", srcFile, destFile, e.Message));
                }
            }
        }

        /// <summary>
        /// Like MergeReferralNetConfig, except that the direction comes from
        /// DatabaseConnectionManagement.IsWorkingWithPracnet rather than from which config files
        /// exist. When that flag is true, Pracnet is the source.
        /// </summary>
        public bool UpdateReferralNetConfigInfo()
        {
            try
            {
                string pracnetSharedPath = GetPracnetSharedPath();
                string medinetSharedPath = GetMedinetSharedPath();

                if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    UpdateReferralNetConfigFromPracnet2Medinet(pracnetSharedPath, medinetSharedPath);
                }
                else
                {
                    UpdateReferralNetConfigFromMedinet2Pracnet(pracnetSharedPath, medinetSharedPath);
                }

                return true;

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Copies one parameter from Pracnet to Medinet in the context only, with no save. A key
        /// present only in Pracnet is added to Medinet. A key present only in Medinet has its value
        /// and comment blanked. A key present on both sides is overwritten. A key present on
        /// neither side is left alone.
        /// </summary>
        private void UpdateParamFromPracnet2Medinet(string key, string medinetSharedPath)
        {
            PracnetClinic pracClinic =
                DatabaseConnectionManagement.PracnetContext.PracnetClinics.
                    Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();

            MedinetClinic medClinic =
                DatabaseConnectionManagement.MedinetContext.MedinetClinics.
                    Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();
            if (pracClinic == null && medClinic == null)
            {
                return;
            }

            string filePath = String.Empty;
            string remoteCertPath = Path.Combine(medinetSharedPath, "RefnetCerts");
            // The certificate path is not copied as it stands. Only the file name is kept, under
            // Medinet's RefnetCerts folder. For example, "C:\Share\RefnetCerts\a.p12" becomes
            // "<medinetSharedPath>\RefnetCerts\a.p12". This test compares the key exactly, but
            // rows are found without regard to case, so a key written in any other case is copied
            // without this conversion.
            if (key == "ReferralNetCertFilePath" && pracClinic != null && !String.IsNullOrWhiteSpace(pracClinic.Value))
            {
                #region convert cert file path
                filePath = Path.Combine(remoteCertPath, Path.GetFileName(pracClinic.Value));
                #endregion
            }
            // The new row takes the key exactly as given, not the spelling stored in Pracnet.
            if (pracClinic != null && medClinic == null)
            {
                medClinic = new MedinetClinic();
                medClinic.Parameter = key;

                if (key == "ReferralNetCertFilePath")
                {
                    // If the Pracnet certificate path is blank, filePath is still empty, so the
                    // Medinet value becomes an empty string.
                    medClinic.Value = filePath;
                }
                else
                {
                    medClinic.Value = pracClinic.Value;
                }
                medClinic.Comment = pracClinic.Comment;
                DatabaseConnectionManagement.MedinetContext.MedinetClinics.Add(medClinic);
            }
            else if (pracClinic == null && medClinic != null)
            {
                // A parameter missing from the source clears the target value rather than deleting
                // the row.
                medClinic.Value = String.Empty;
                medClinic.Comment = String.Empty;
            }
            else
            {
                if (key == "ReferralNetCertFilePath")
                {
                    medClinic.Value = filePath;
                }
                else
                {
                    medClinic.Value = pracClinic.Value;
                }
                medClinic.Comment = pracClinic.Comment;
            }
        }

        /// <summary>
        /// This is the reverse of UpdateParamFromPracnet2Medinet. It makes one Pracnet parameter
        /// match Medinet, using the same four cases. The certificate path is moved under Pracnet's
        /// RefnetCerts folder. The context is not saved here.
        /// </summary>
        private void UpdateParamFromMedinet2Pracnet(string key, string pracnetSharedPath)
        {
            PracnetClinic pracClinic =
                DatabaseConnectionManagement.PracnetContext.PracnetClinics.
                    Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();

            MedinetClinic medClinic =
                DatabaseConnectionManagement.MedinetContext.MedinetClinics.
                    Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();
            if (pracClinic == null && medClinic == null)
            {
                return;
            }

            string filePath = String.Empty;
            
            string remoteCertPath = Path.Combine(pracnetSharedPath, "RefnetCerts");
            // Only the file name of the Medinet path is kept. It is rebased under
            // pracnetSharedPath\RefnetCerts, which is where
            // UpdateReferralNetConfigFromMedinet2Pracnet copies the file.
            if (key == "ReferralNetCertFilePath" && medClinic != null && !String.IsNullOrWhiteSpace(medClinic.Value))
            {
                #region convert cert file path
                filePath = Path.Combine(remoteCertPath, Path.GetFileName(medClinic.Value));
                #endregion
            }
            if (medClinic != null && pracClinic == null)
            {
                pracClinic = new PracnetClinic();
                pracClinic.Parameter = key;

                if (key == "ReferralNetCertFilePath")
                {
                    pracClinic.Value = filePath;
                }
                else
                {
                    pracClinic.Value = medClinic.Value;
                }
                pracClinic.Comment = medClinic.Comment;
                DatabaseConnectionManagement.PracnetContext.PracnetClinics.Add(pracClinic);
            }
            else if (medClinic == null && pracClinic != null)
            {
                // When the row is missing on the Medinet side, the Pracnet value and comment are
                // blanked, and the row is kept.
                pracClinic.Value = String.Empty;
                pracClinic.Comment = String.Empty;
            }
            else
            {
                if (key == "ReferralNetCertFilePath")
                {
                    // A blank Medinet certificate path leaves filePath empty, so the Pracnet value
                    // is cleared to an empty string.
                    pracClinic.Value = filePath;
                }
                else
                {
                    pracClinic.Value = medClinic.Value;
                }
                pracClinic.Comment = medClinic.Comment;
            }
        }
    }
}
