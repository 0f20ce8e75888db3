using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Umbar_3.Classes
{
    /// <summary>
    /// Certificates with a private key in the current user's personal store; the settings keep
    /// the serial number of the active one.
    /// </summary>
    public static class Certificates
    {
        public class CertificatesClass
        {
            public string SN { get; set; }
            public string Name { get; set; }
        }

        public static Task<List<CertificatesClass>> GetListOfCertificates()
        {
            return Task.Run(() => ReadStore().Select(x => new CertificatesClass
            {
                SN = x.SerialNumber,
                Name = $"{x.GetNameInfo(X509NameType.SimpleName, false)} (до {x.NotAfter:dd.MM.yyyy})"
            }).ToList());
        }

        /// <summary>
        /// The certificate with this serial number, or null; OneC and NSD sign in with it.
        /// </summary>
        public static X509Certificate2 FindBySN(string sn)
        {
            if (string.IsNullOrEmpty(sn)) return null;
            return ReadStore().FirstOrDefault(x => x.SerialNumber == sn);
        }

        private static List<X509Certificate2> ReadStore()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                return store.Certificates.Cast<X509Certificate2>().Where(x => x.HasPrivateKey).ToList();
            }
            catch
            {
                return new List<X509Certificate2>();
            }
            finally
            {
                store.Close();
            }
        }
    }
}
