/*
 * Seam between InstallHandler and signature checks and process launches.
 */
namespace ClientService.Installer;

public interface IInstallerOperations
{
    bool ValidateSignature(string filePath);

    string RunProcess(string path, string args, bool useUac);
}
