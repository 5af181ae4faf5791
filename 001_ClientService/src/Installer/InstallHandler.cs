/*
 * Turns an "INSTALL: " request into an installer launch. The payload is split on ';': field 0 is
 * the path, field 2 a multi-client flag and field 3 a UAC flag, and each flag is false unless it
 * parses as true. After an optional signature check, the file either runs through msiexec with
 * quiet arguments or is launched directly with fixed switches. Results and errors come back as
 * strings.
 */
using System;
using System.Globalization;

namespace ClientService.Installer;

public sealed class InstallHandler
{
    private readonly IInstallerOperations installerOperations;

    public InstallHandler(IInstallerOperations installerOperations)
    {
        this.installerOperations = installerOperations;
    }

    public string HandleRequest(string messageData, bool doSignatureCheck)
    {
        try
        {
            EventLogWriter.Info("Handling request");
            if (!MessageCodes.IsCodeType(messageData, "INSTALL: "))
            {
                return "ERROR: Unknown request " + messageData;
            }

            var data = MessageCodes.ParseData(messageData, "INSTALL: ").Split(';');
            var filePath = data.Length > 0 ? data[0] : string.Empty;
            string args;
            // Example: "x.msi;;true;false" gives multi-client true and UAC false. "x.msi" alone
            // leaves both false.
            var isMultiClientInstallation = data.Length > 2 && bool.TryParse(data[2], out var multiClient) && multiClient;
            var useUac = data.Length > 3 && bool.TryParse(data[3], out var uac) && uac;
            // The signature is checked on the requested path before that path is replaced by
            // msiexec.
            if (doSignatureCheck && !installerOperations.ValidateSignature(filePath))
            {
                return "ERROR:  SIGNATURE: Signature failed to be verified " + filePath;
            }

            if (isMultiClientInstallation)
            {
                // The path is wrapped in quotes inside the msiexec arguments, so an embedded quote
                // would end it early.
                if (filePath.IndexOf('"') >= 0)
                {
                    return "ERROR: Invalid file path " + filePath;
                }

                args = string.Format(
                    CultureInfo.InvariantCulture,
                    "/i \"{0}\" /quiet /qn /norestart SKIPINSTALLUPDATER=1 MULTICLIENT=1",
                    filePath);
                filePath = "msiexec";
            }
            else
            {
                args = "/VERYSILENT /NORESTART /SUPPRESSMSGBOXES "
                       + "/EULA=ACCEPT /TYPE=Client /COMPONENTS=\"axis_camera_station_client\" /MultiClient";
            }

            return installerOperations.RunProcess(filePath, args, useUac);
        }
        catch (Exception exception) when (exception.IsNotFatal())
        {
            return "ERROR: " + exception.Message;
        }
    }
}
