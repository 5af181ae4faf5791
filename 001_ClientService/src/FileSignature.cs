/*
 * Decides whether a file's signing certificate is acceptable. The path overload pulls the signer
 * certificate out of the file and returns false if that fails. The certificate overload requires
 * an exact subject name and builds a chain without revocation checks. It accepts chain or element
 * errors only when the sole problem is an expired certificate and the native Authenticode check in
 * NativeMethods passes for the file. Each rejection is logged as a warning and returns false
 * instead of throwing.
 */
namespace ClientService;

using System;
using System.Security.Cryptography.X509Certificates;

using ClientService.Private;

public static class FileSignature
{
    public static bool IsValidSignature(string filePath)
    {
        EventLogWriter.Debug("Validate: " + filePath);

        X509Certificate2 certificate;
        try
        {
            // CreateFromSignedFile reads the signer certificate embedded in the file, so an
            // unsigned or unreadable file throws here. The result is wrapped in X509Certificate2
            // for the chain builder and the subject check.
            certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
        }
        catch (Exception exception) when (exception.IsNotFatal())
        {
            EventLogWriter.Warn($"Could not create certificate from signed file {filePath}. {exception}");
            return false;
        }

        return IsValidSignature(certificate, filePath);
    }

    /// <summary>
    /// filePath is read only when the chain reports errors, because the expiry exemption then runs
    /// the native check on that path.
    /// </summary>
    public static bool IsValidSignature(X509Certificate2 certificate, string filePath = "")
    {
        if (IncorrectSubjectNameOnCertificate(certificate))
        {
            EventLogWriter.Warn("File signature is invalid: Subject name on certificate is incorrect.");
            return false;
        }

        using (X509Chain chain = new X509Chain())
        {
            // Revocation lists are not consulted, so the chain status reflects trust, time and
            // structure only.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            var isValid = chain.Build(certificate);

            // Lazy delays the native call until an expiry case needs it and runs it at most once,
            // even when the chain check and several elements all ask.
            var wasSignedWithinValidityTime = new Lazy<bool>(() => WasSignedWithinValidityOfCertificate(filePath));

            if (!isValid)
            {
                // Example: a chain whose only status is NotTimeValid, on a certificate whose
                // NotAfter has passed, continues if the native check accepts the file. Any other
                // status, or two statuses, rejects it.
                if (!IsOnlyExpired(chain.ChainStatus, certificate) || !wasSignedWithinValidityTime.Value)
                {
                    EventLogWriter.Warn("File signature is invalid: invalid certificate chain");
                    return false;
                }
            }

            var chainElementsValid = true;
            foreach (var element in chain.ChainElements)
            {
                EventLogWriter.Debug($"Element issuer name: {element.Certificate.Issuer}.\r\n" +
                                     $"Element certificate valid until: {element.Certificate.NotAfter}.\r\n" +
                                     $"Element information: {element.Information}.\r\n" +
                                     $"Element error status length: {element.ChainElementStatus.Length}.\r\n");

                var chainStatuses = element.ChainElementStatus;
                if (chainStatuses.Length > 0)
                {
                    // Each element's statuses go through the same test, always with the
                    // certificate argument. The loop keeps going after a failure so that every bad
                    // element gets logged.
                    if (!IsOnlyExpired(chainStatuses, certificate) || !wasSignedWithinValidityTime.Value)
                    {
                        EventLogWriter.Warn("File signature is invalid: chain element error " + element.Information + ".");
                        chainElementsValid = false;
                    }
                }
            }

            if (!chainElementsValid)
            {
                EventLogWriter.Warn("File signature is invalid: chain element status is not OK.");
                return false;
            }

            return true;
        }
    }

    private static bool IncorrectSubjectNameOnCertificate(X509Certificate2 certificate)
    {
        // Compares the full distinguished name as an exact ordinal string, so a different
        // attribute order, spacing or an extra attribute rejects the certificate.
        return certificate.SubjectName.Name != "CN=Example Vendor Ltd, O=Example Vendor Ltd, L=Exampleville, C=SE";
    }

    private static bool IsOnlyExpired(X509ChainStatus[] chainStatuses, X509Certificate2 certificate)
    {
        // True only for exactly one status, NotTimeValid, with NotAfter before local now. A
        // certificate that is not yet valid also reports NotTimeValid but fails the NotAfter test.
        return chainStatuses.Length == 1 && chainStatuses[0].Status.Equals(X509ChainStatusFlags.NotTimeValid) &&
            certificate.NotAfter < DateTime.Now;
    }

    private static bool WasSignedWithinValidityOfCertificate(string filePath)
    {
        return NativeMethods.IsAuthenticodeSignatureValid(filePath);
    }
}
