/*
 * Prefix helpers: IsCodeType matches case-insensitively and rejects blank input, and ParseData
 * returns the text after the prefix.
 */
using System;

namespace ClientService;

public static class MessageCodes
{
    public static bool IsCodeType(this string message, string code)
    {
        return !string.IsNullOrWhiteSpace(message) && message.StartsWith(code, StringComparison.OrdinalIgnoreCase);
    }

    public static string ParseData(string message, string code)
    {
        return message.Substring(code.Length);
    }
}
