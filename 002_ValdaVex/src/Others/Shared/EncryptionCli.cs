using System.IO;
using System.Security.Cryptography;
using System.Text;
using BeasBusiness.Others.Utils;

namespace ValdaVex.Others.Shared;

/// <summary>
/// Command-line entry point that encrypts the contents of an input file and writes
/// the result to an output file.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal static class EncryptionCli
{
    public const string ArgSwitch = "--encrypt-dpapi";

    /// <returns>Exit code (0 success, non-zero failure).</returns>
    public static int Run(string[] args)
    {
        try
        {
            // args[0] is expected to be the switch itself, so the two paths are at index 1 and 2.
            if (args.Length < 3)
            {
                Console.Error.WriteLine($"Usage: {ArgSwitch} <inputFile> <outputFile>");
                // Exit code 2 means wrong usage. Exit code 1, below, means the encryption or file
                // I/O failed.
                return 2;
            }

            var inputPath = args[1];
            var outputPath = args[2];

            // Trimming removes the trailing newline that text editors add, which would otherwise
            // be encrypted as part of the secret.
            var plaintext = File.ReadAllText(inputPath, Encoding.UTF8).Trim();
            var base64 = EncryptionHelper.Encrypt(plaintext);

            // No BOM: some INI/config consumers misparse a UTF-8 BOM prefix.
            File.WriteAllText(outputPath, base64, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            return 0;
        }
        catch (Exception ex)
        {
            // Only the message is printed. The plaintext is never written to the console.
            Console.Error.WriteLine($"DPAPI encryption failed: {ex.Message}");
            return 1;
        }
    }
}
