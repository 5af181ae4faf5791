/*
 * Checks FileSignature.IsValidSignature on scripts written by the shared vendor fixture, each with
 * any certificate appended as PEM.
 */
using System.IO;

using ClientService;
using Xunit;

namespace AcsClientService.Tests;

[Collection("Vendor")]
public class FileSignatureTests
{
    private readonly VendorFixture vendor;

    public FileSignatureTests(VendorFixture vendor)
    {
        this.vendor = vendor;
    }

    [Theory]
    [InlineData(VendorFixture.Subject, true, true)]
    [InlineData("CN=Other Vendor Ltd, O=Other Vendor Ltd, L=Exampleville, C=SE", true, false)]
    [InlineData(VendorFixture.Subject, false, false)]
    public void OnlyTheVendorsCertificateUnderATrustedRootIsValid(string subject, bool trustedRoot, bool valid)
    {
        // The untrusted root is made fresh and never added to the store, so the third case keeps
        // the vendor's subject yet must fail on the chain, while the second fails on subject
        // alone.
        var root = trustedRoot ? vendor.TrustedRoot : VendorFixture.CreateRoot("CN=Untrusted Root");
        var installer = vendor.WriteInstaller("signed", "exit 0", VendorFixture.CreateLeaf(root, subject));

        Assert.Equal(valid, FileSignature.IsValidSignature(installer));
    }

    [Fact]
    public void FileWithoutCertificateOrMissingFileIsNotValid()
    {
        var unsigned = vendor.WriteInstaller("unsigned", "exit 0", null);

        Assert.False(FileSignature.IsValidSignature(unsigned));
        // A path with no file behind it must give false rather than throw.
        Assert.False(FileSignature.IsValidSignature(Path.Combine(vendor.Folder, "missing")));
    }
}
