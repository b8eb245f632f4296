/*
 * Runs the program's entry point in-process with --encrypt-dpapi and checks its exit codes: 0 on
 * success, 2 when the output path is missing, and 1 when the input cannot be read. The success
 * case also reads the written file back through EncryptionHelper.Decrypt.
 */
using System.Text;
using BeasBusiness.Others.Utils;

namespace Enterprise.Tests.Start;

/// <summary>The program's <c>--encrypt-dpapi</c> mode, run through its entry point.</summary>
public class EncryptionCliTests
{
    /// <summary>
    /// The arguments go in as the entry point's single string-array parameter, and its boxed return
    /// value is the exit code.
    /// </summary>
    private static int RunProgram(params string[] args) =>
        (int)typeof(Program).Assembly.EntryPoint!.Invoke(null, [args])!;

    [Fact]
    public void EncryptWritesTheSecretTrimmedAndSealedWithoutBom()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // The key directory lies under the test's temporary folder. The variable is set for the
        // whole process.
        Environment.SetEnvironmentVariable("DPAPI_STANDIN_KEY_DIR", Path.Combine(dir, "keys"));
        var input = Path.Combine(dir, "secret.txt");
        var output = Path.Combine(dir, "secret.enc");
        File.WriteAllText(input, "  s3cret-password\n");

        Assert.Equal(0, RunProgram("--encrypt-dpapi", input, output));

        var bytes = File.ReadAllBytes(output);
        // 0xEF is the first byte of a UTF-8 byte order mark, so the file must begin directly with
        // the sealed text.
        Assert.NotEqual(0xEF, bytes[0]);
        var written = Encoding.UTF8.GetString(bytes);
        Assert.DoesNotContain("s3cret", written);
        Assert.Equal("s3cret-password", EncryptionHelper.Decrypt(written));
        Assert.Equal("s3cret-password", EncryptionHelper.Decrypt("ENCRYPTED:" + written));
    }

    [Fact]
    public void MissingOutputArgumentExitsWithUsageCode()
    {
        Assert.Equal(2, RunProgram("--encrypt-dpapi", "only-input.txt"));
    }

    [Fact]
    public void UnreadableInputExitsWithErrorCode()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Assert.Equal(1, RunProgram("--encrypt-dpapi", Path.Combine(dir, "missing.txt"), Path.Combine(dir, "out.enc")));
        Assert.False(File.Exists(Path.Combine(dir, "out.enc")));
    }
}
