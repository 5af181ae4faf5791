/*
 * The initializers for TrustedRoot and Folder run before the constructor body, so the root exists
 * when it is added to the store and used to issue VendorLeaf. Changes to PATH last for the whole
 * process and the trusted root stays in the user's store until Dispose removes it, so the
 * collection keeps all its test classes on this one instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Xunit;

namespace AcsClientService.Tests;

// Makes the vendor's certificates at test time, trusts their root in the CurrentUser Root store while
// the tests of the "Vendor" collection run, and writes installers that carry a certificate.
public sealed class VendorFixture : IDisposable
{
    public const string Subject = "CN=Example Vendor Ltd, O=Example Vendor Ltd, L=Exampleville, C=SE";

    public VendorFixture()
    {
        var stubs = AppContext.BaseDirectory;
        // Walks up from the test output folder to the first ancestor that holds stubs/msiexec.
        while (!File.Exists(Path.Combine(stubs, "stubs", "msiexec")))
        {
            stubs = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(stubs))!;
        }

        // Prepending with the Unix separator puts the stub tools ahead of any real ones for every
        // process the tests start.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(TrustedRoot);
        VendorLeaf = CreateLeaf(TrustedRoot);
    }

    public X509Certificate2 TrustedRoot { get; } = CreateRoot("CN=Test Root " + Guid.NewGuid());

    public X509Certificate2 VendorLeaf { get; }

    public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

    public static X509Certificate2 CreateRoot(string name)
    {
        var request = new CertificateRequest(name, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Marks the root as a certificate authority with no path-length limit, so chain building
        // accepts it as an issuer.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    }

    public static X509Certificate2 CreateLeaf(X509Certificate2 root, string subject = Subject)
    {
        var request = new CertificateRequest(subject, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The leaf's validity, from one hour back to one month ahead, sits inside the root's, and
        // a new Guid's 16 bytes serve as its serial number.
        return request.Create(root, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddMonths(1), Guid.NewGuid().ToByteArray());
    }

    // A shell script that ends before the certificate's PEM, if any, which follows it in the file.
    public string WriteInstaller(string name, string script, X509Certificate2? certificate)
    {
        var path = Path.Combine(Folder, name);
        // The exit line stops the shell before the PEM text. With no certificate the interpolation
        // is empty and the script simply ends.
        File.WriteAllText(path, $"#!/bin/sh\n{script}\nexit\n{certificate?.ExportCertificatePem()}\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    public void Dispose()
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Remove(TrustedRoot);
        Directory.Delete(Folder, true);
    }
}

[CollectionDefinition("Vendor")]
public sealed class VendorCollection : ICollectionFixture<VendorFixture>
{
}
