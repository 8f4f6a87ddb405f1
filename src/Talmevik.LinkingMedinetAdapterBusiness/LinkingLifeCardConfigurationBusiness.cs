/*
 * Copies a fixed set of LifeCard clinic settings between the Pracnet and Medinet clinic parameter
 * tables, treating the active side as the source. Keys are matched case-insensitively. A setting
 * present on only one side is created on the other, and a setting present on both has the target's
 * value overwritten. Both contexts are saved after all keys are processed, and the shared
 * connection is closed whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterUtils;
using Talmevik.LinkingMedinetAdapterCore;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;

namespace Talmevik.LinkingMedinetAdapterBusiness
{

    public class LinkingLifeCardConfigurationBusiness : ILinkingLifeCardConfigurationBusiness
    {
        /// <summary>
        /// These are the setting names to sync, filled by the constructor. Their exact spellings
        /// become the Parameter of any row created on the missing side.
        /// </summary>
        List<string> keys = new List<string>();
        public LinkingLifeCardConfigurationBusiness() {
            keys.Add("UseLifeCard");
            keys.Add("UseLCProductionEnvironment");
            keys.Add("LCStagingBaseURL");
            keys.Add("LCStagingClientId");
            keys.Add("LCStagingClientSecret");
            keys.Add("LCProductionBaseURL");
            keys.Add("LCProductionClientId");
            keys.Add("LCProductionClientSecret");
            keys.Add("UseOptOutLCRegistration");
        }

        /// <summary>
        /// Lowercasing both sides makes "uselifecard" match "UseLifeCard". If several rows match,
        /// only the first one returned is used.
        /// </summary>
        private void UpdateParamFromPracnet2Medinet(string key) {
            
            var pracnet = DatabaseConnectionManagement.PracnetContext.PracnetClinics.Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();
            var medinet = DatabaseConnectionManagement.MedinetContext.MedinetClinics.Where(c => c.Parameter.ToLower() == key.ToLower()).FirstOrDefault();
            
            if (pracnet == null && medinet == null) return;
            
            // Missing rows are added to whichever side lacks them, regardless of direction. So for
            // a key found only in Medinet, this Pracnet-to-Medinet pass still creates the Pracnet
            // row from the Medinet value.
            if (pracnet != null && medinet == null) {
                medinet = new MedinetClinic();
                medinet.Parameter = key;
                medinet.Value = pracnet.Value;

                DatabaseConnectionManagement.MedinetContext.MedinetClinics.Add(medinet);
    
                return;
            }

            if (medinet != null && pracnet == null) {
                pracnet = new PracnetClinic();
                pracnet.Parameter = key;
                pracnet.Value = medinet.Value;

                DatabaseConnectionManagement.PracnetContext.PracnetClinics.Add(pracnet);

                return;
            }

            // Both rows exist at this point, and Pracnet wins: Pracnet "True" with Medinet "False"
            // leaves Medinet "True". The change is only tracked until SaveChanges runs.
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

            // This mirrors the Pracnet-first method: when both rows are present, the Medinet value
            // is copied onto Pracnet.
            pracnet.Value = medinet.Value;
        }

        private void UpdateLifeCardConfigFromPracnet2Medinet()
        {
            foreach (var key in keys) {
                UpdateParamFromPracnet2Medinet(key);
            }

            // Each context commits in its own SaveChanges call, Pracnet first, so rows added on
            // either side are written.
            DatabaseConnectionManagement.PracnetContext.SaveChanges();
            DatabaseConnectionManagement.MedinetContext.SaveChanges();
        }

        private void UpdateLifeCardConfigFromMedinet2Pracnet()
        {
           foreach (var key in keys) {
                UpdateParamFromMedinet2Pracnet(key);
            }

            DatabaseConnectionManagement.PracnetContext.SaveChanges();
            DatabaseConnectionManagement.MedinetContext.SaveChanges();
        }

        public bool UpdateLifeCardConfigInfo()
        {
            try
            {
                if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    UpdateLifeCardConfigFromPracnet2Medinet();
                }
                else
                {                   
                    UpdateLifeCardConfigFromMedinet2Pracnet();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // This runs on success and on failure, so the shared connection is closed even
                // when SaveChanges throws.
                CloseConnection();
            }
        }

        private void CloseConnection() {
            DatabaseConnectionManagement.CloseConnection();
        }
    }
}
