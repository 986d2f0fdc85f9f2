// Stand-in for Windows' certificate dialog (X509Certificate2UI), which Mono does not implement.
// Compiled only where the build is not on Windows: it picks the first certificate offered,
// as if OK were pressed on the dialog's first entry, or none when none is offered.
using System.Security.Cryptography.X509Certificates;

namespace BraveTec
{
    /// <summary>
    /// Ignores title, message and flag, unlike Windows' dialog.
    /// </summary>
    internal static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            if (certificates.Count > 0)
            {
                selected.Add(certificates[0]);
            }
            return selected;
        }
    }
}
