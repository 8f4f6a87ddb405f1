/*
 * Keeps the patient portal settings aligned between the Pracnet and Medinet clinic parameter
 * tables, with the currently active database as the source. These are the integration flag, the
 * base URL and the confirm-online-patient notification flag. Each key is looked up
 * case-insensitively on both sides. A missing row is created from the other side's value, and when
 * both rows exist the target is overwritten. Both contexts save once after the loop, and the
 * connection is closed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterUtils;
using Talmevik.LinkingMedinetAdapterCore;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;


namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingPatientPortalConfigurationBusiness : ILinkingPatientPortalConfigurationBusiness
    {
        /// <summary>
        /// These are the names synced by this class; new rows take these spellings as their
        /// Parameter.
        /// </summary>
        List<string> keys = new List<string>();
        public LinkingPatientPortalConfigurationBusiness() {
            keys.Add("UsePPIntegration");
            keys.Add("PPBaseURL");
            keys.Add("EnableConfirmOnlinePatientNotification");
        }

        private void UpdateParamFromPracnet2Medinet(string key) {
            
            var pracnet = DatabaseConnectionManagement.PracnetContext.PracnetClinics.Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();
            var medinet = DatabaseConnectionManagement.MedinetContext.MedinetClinics.Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();
            
            // A key absent from both tables is skipped, so no row is created without a source
            // value.
            if (pracnet == null && medinet == null) return;
            
            if (pracnet != null && medinet == null) {
                medinet = new MedinetClinic();
                medinet.Parameter = key;
                medinet.Value = pracnet.Value;

                DatabaseConnectionManagement.MedinetContext.MedinetClinics.Add(medinet);
    
                return;
            }

            // Even in the Pracnet-to-Medinet pass, a row that exists only in Medinet is copied
            // back into Pracnet. Direction therefore only decides the case where both rows exist.
            if (medinet != null && pracnet == null) {
                pracnet = new PracnetClinic();
                pracnet.Parameter = key;
                pracnet.Value = medinet.Value;

                DatabaseConnectionManagement.PracnetContext.PracnetClinics.Add(pracnet);

                return;
            }

            // For example, if Pracnet has a PPBaseURL and Medinet holds an older URL, Medinet ends
            // up with the Pracnet URL once SaveChanges runs.
            medinet.Value = pracnet.Value;
        }

        private void UpdateParamFromMedinet2Pracnet (string key) {
    
            var pracnet = DatabaseConnectionManagement.PracnetContext.PracnetClinics.Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();
            var medinet = DatabaseConnectionManagement.MedinetContext.MedinetClinics.Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();

            if (pracnet == null && medinet == null) return;

            if (medinet != null && pracnet == null) {
                pracnet = new PracnetClinic();
                pracnet.Parameter = key;
                pracnet.Value = medinet.Value;

                DatabaseConnectionManagement.PracnetContext.PracnetClinics.Add(pracnet);

                return;
            }

            if (pracnet != null && medinet == null) {
                medinet = new MedinetClinic();
                medinet.Parameter = key;
                medinet.Value = pracnet.Value;

                DatabaseConnectionManagement.MedinetContext.MedinetClinics.Add(medinet);

                return;
            }

            // When both rows are present, the Medinet value replaces the Pracnet one.
            pracnet.Value = medinet.Value;
        }

        
        private void UpdatePPConfigFromPracnet2Medinet()
        {
            foreach (var key in keys) {
                UpdateParamFromPracnet2Medinet(key);
            }

            // Adds and edits stay pending in the two contexts until these calls; Pracnet commits
            // first, then Medinet.
            DatabaseConnectionManagement.PracnetContext.SaveChanges();
            DatabaseConnectionManagement.MedinetContext.SaveChanges();
        }

        private void UpdatePPConfigFromMedinet2Pracnet()
        {
           foreach (var key in keys) {
                UpdateParamFromMedinet2Pracnet(key);
            }

            DatabaseConnectionManagement.PracnetContext.SaveChanges();
            DatabaseConnectionManagement.MedinetContext.SaveChanges();
        }

        private void CloseConnection() {
            DatabaseConnectionManagement.CloseConnection();
        }

        public bool UpdatePatientPortalConfigInfo()
        {
            try
            {                
                // IsWorkingWithPracnet chooses which side acts as the source.
                if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    UpdatePPConfigFromPracnet2Medinet();
                }
                else
                {                   
                    UpdatePPConfigFromMedinet2Pracnet();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes the shared connection after success or after an exception, including one
                // rethrown from SaveChanges.
                CloseConnection();
            }
        }
    }
}
