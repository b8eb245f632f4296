using System.Security.Cryptography;
using System.Text;

namespace BeasBusiness.Others.Audit;

/// <summary>
/// Utility that computes SHA-256 hashes for the append-only audit hash chain.
///
/// The genesis hash is 64 zero characters ("0000...0000") used as the
/// PreviousHash for the very first row in a chain.
///
/// The payload is deterministic: fields are concatenated in a fixed order with
/// a separator before hashing, ensuring that the same inputs always produce
/// the same output regardless of serialisation order issues.
/// </summary>
public static class HashChainHelper
{
    /// <summary>
    /// The initial "previous hash" for a chain with no existing audit rows.
    /// </summary>
    public const string Genesis = "0000000000000000000000000000000000000000000000000000000000000000";

    /// <summary>
    /// Computes the SHA-256 hex string for an audit row, chaining it to
    /// the previous row's hash.
    /// </summary>
    /// <param name="sequenceNumber">Row sequence number</param>
    /// <param name="entityName">Entity type name</param>
    /// <param name="entityKey">Serialised primary key</param>
    /// <param name="operation">I, U, or D</param>
    /// <param name="oldValues">JSON of changed columns (U/D only)</param>
    /// <param name="newValues">JSON of changed columns (I/U only)</param>
    /// <param name="userCode">Authenticated user code</param>
    /// <param name="timestampUtc">UTC timestamp of the change</param>
    /// <param name="reason">User-supplied reason, null if optional and not given</param>
    /// <param name="version">Application version from the X-Version header, null if not set</param>
    /// <param name="previousHash">Hash of the immediately preceding row (genesis if first)</param>
    public static string ComputeHash(
        long sequenceNumber,
        string entityName,
        string entityKey,
        string operation,
        string? oldValues,
        string? newValues,
        string userCode,
        DateTime timestampUtc,
        string? reason,
        string? version,
        string previousHash)
    {
        var sb = new StringBuilder();
        // Fields are joined with '|' and nothing is escaped, so a '|' inside a value can shift
        // field boundaries.
        sb.Append(sequenceNumber);
        sb.Append('|');
        sb.Append(entityName);
        sb.Append('|');
        sb.Append(entityKey);
        sb.Append('|');
        sb.Append(operation);
        sb.Append('|');
        sb.Append(oldValues ?? "");
        sb.Append('|');
        sb.Append(newValues ?? "");
        sb.Append('|');
        sb.Append(userCode);
        sb.Append('|');
        // Round-trip "O" format keeps full tick precision, so verification must hash the exact
        // stored timestamp, including its DateTimeKind.
        sb.Append(timestampUtc.ToString("O"));
        sb.Append('|');
        sb.Append(reason ?? "");
        sb.Append('|');
        sb.Append(version ?? "");
        sb.Append('|');
        sb.Append(previousHash);

        // Hex output is lowercased, e.g. 32 bytes give 64 lowercase hex characters, matching the
        // genesis length.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString()));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
