// Stand-in for the maker's CertificateGenerator library (not part of this product): the two certificate
// conversions that LinkingReferralNetConfigBusiness calls, done with .NET's own X509 classes.
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace CertificateGenerator
{
    public static class BouncyCastleCertificate
    {
        public static List<string> GetCertFromPSI(string fileName, X509ContentType contentType, string password)
        {
            X509Certificate2Collection certificates = X509CertificateLoader.LoadPkcs12CollectionFromFile(fileName, password, X509KeyStorageFlags.Exportable);
            string extension = contentType == X509ContentType.Cert ? ".cer" : ".pfx";
            List<string> files = new List<string>();
            for (int i = 0; i < certificates.Count; i++)
            {
                string certFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_" + i + extension);
                File.WriteAllBytes(certFile, certificates[i].Export(contentType, password));
                files.Add(certFile);
            }
            return files;
        }

        public static void ConvertP12ToCer(string p12FileName, string password, string cerFileName)
        {
            using (X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12FromFile(p12FileName, password))
            {
                File.WriteAllBytes(cerFileName, certificate.Export(X509ContentType.Cert));
            }
        }
    }
}
