using BeasBusiness.Others.Utils;
using System.Runtime.Versioning;
using System.Text;

namespace ValdaVex.Cli;

/// <summary>
/// Handler for the <c>--encrypt-dpapi</c> CLI switch. Reads a plaintext secret from a file,
/// encrypts it through <see cref="EncryptionHelper.Encrypt"/> and writes the
/// ciphertext to an output file.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class EncryptionCli
{
    /// <summary>The <c>--encrypt-dpapi</c> switch accepted as the first CLI argument.</summary>
    public const string ArgSwitch = "--encrypt-dpapi";

    /// <summary>
    /// Entry point for the CLI mode. Exit codes: 0 = success, 1 = unexpected error,
    /// 2 = invalid arguments.
    /// </summary>
    /// <param name="args">
    /// Expected shape: <c>[ArgSwitch, inputFile, outputFile]</c>.
    /// </param>
    public static int Run(string[] args)
    {
        try
        {
            // Index 0 is the switch itself, so both paths need at least three entries; extra
            // arguments are ignored.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: --encrypt-dpapi <inputFile> <outputFile>");
                return 2;
            }

            var inputPath = args[1];
            var outputPath = args[2];

            // Read the plaintext secret, trimmed of surrounding whitespace.
            var plaintext = File.ReadAllText(inputPath, Encoding.UTF8).Trim();

            // Any failure here or in file access falls through to exit code 1.
            var encrypted = EncryptionHelper.Encrypt(plaintext);

            // WriteAllText with a BOM-less UTF-8 encoding.
            File.WriteAllText(outputPath, encrypted, new UTF8Encoding(false));

            return 0;
        }
        catch (Exception ex)
        {
            // Single human-readable line, no stack trace.
            Console.Error.WriteLine($"DPAPI encryption failed: {ex.Message}");
            return 1;
        }
    }
}
