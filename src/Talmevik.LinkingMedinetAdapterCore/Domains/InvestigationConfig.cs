/*
 * Reads and writes a list of per-provider settings as XML with XmlSerializer. Load turns a file
 * into a config, or gives null when the file is absent. GetDetail finds a provider's entry in the
 * list and can append a new empty one. Save writes the whole list back over the file. The two
 * ShouldSerialize methods let plain passwords be read but keep them out of what Save writes, so a
 * load followed by a save drops them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Talmevik.LinkingMedinetAdapterCore.Domains
{
    public enum PROVIDERS
    {
        ReferralNet
    }

    public class InvestigationDetail
    {
        public PROVIDERS Provider { get; set; }
        public string ClinicUsername { get; set; }
        public string ClinicPassword { get; set; }
        public string Specialty { get; set; }
        public string Organisation { get; set; }
        public string CertPassword { get; set; }
        public int UpdatingInterval { get; set; }
        public int MaxRecordMatchingNum { get; set; }
        public bool ServiceEnabled { get; set; }
        public DateTime? RefDocInfoLastUpdatedTime { get; set; }
        public bool IsStagingEnv { get; set; }
        public string ImportedCertificatePath { get; set; }
        public string ServiceBaseURL { get; set; }
        public string PasswordEncrypted { get; set; }
        public string CertPasswordEncrypted { get; set; }

        // The plain passwords are read from an old config file but never written to one: only their encrypted forms are.
        public bool ShouldSerializeClinicPassword()
        {
            return false;
        }

        public bool ShouldSerializeCertPassword()
        {
            return false;
        }
    }

    public class InvestigationConfig
    {
        public List<InvestigationDetail> InvestigationDetails { get; set; }

        public InvestigationConfig()
        {
            InvestigationDetails = new List<InvestigationDetail>();
        }

        /// <summary>
        /// A missing file gives null rather than an empty config, so callers must check for it. A
        /// file that exists but is not valid XML makes Deserialize throw.
        /// </summary>
        public static InvestigationConfig Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }
            using (FileStream stream = File.OpenRead(fileName))
            {
                return (InvestigationConfig)new XmlSerializer(typeof(InvestigationConfig)).Deserialize(stream);
            }
        }

        /// <summary>
        /// If the file holds duplicates, only the first entry for a provider counts. With
        /// createIfMissing false, a missing provider gives null and the list is left alone. With
        /// true, the new entry exists only in memory until a later Save.
        /// </summary>
        public InvestigationDetail GetDetail(PROVIDERS provider, bool createIfMissing)
        {
            InvestigationDetail detail = InvestigationDetails.FirstOrDefault(d => d.Provider == provider);
            if (detail == null && createIfMissing)
            {
                detail = new InvestigationDetail { Provider = provider };
                InvestigationDetails.Add(detail);
            }
            return detail;
        }

        public void Save(string fileName)
        {
            // File.Create truncates an existing file, so the whole config is replaced rather than
            // merged.
            using (FileStream stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(InvestigationConfig)).Serialize(stream, this);
            }
        }
    }
}
