/*
 * Checks that BraveTec.GetCertificate passes over an expired certificate in the current user's
 * personal store and picks a valid one once that is present. Both certificates come from .cer
 * files beside the test binary, and the finally block takes them out of the store again.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace BraveTec
{
    public class CertificateTests
    {
        [Fact]
        public void GetCertificateOffersOnlyTheValidOnes()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            X509Certificate2 expired = new X509Certificate2(Path.Combine(folder, "expired.cer"));
            X509Certificate2 valid = new X509Certificate2(Path.Combine(folder, "valid.cer"));
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(expired);
                // With only the expired certificate added, no certificate is expected back.
                Assert.Null(BraveTec.GetCertificate());
                store.Add(valid);
                Assert.Equal(valid.Thumbprint, BraveTec.GetCertificate().Thumbprint);
            }
            finally
            {
                store.Remove(expired);
                store.Remove(valid);
                store.Close();
            }
        }
    }
}
