/*
 * Computes one link of the audit hash chain: a record's fields and the previous record's hash are
 * joined with '|' and SHA-256 hashed, so changing any earlier record alters every later hash.
 */
using System.Security.Cryptography;
using System.Text;

namespace BeasBusiness.Others.Audit;

public static class HashChainHelper
{
    public const string Genesis = "0000000000000000000000000000000000000000000000000000000000000000";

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
        string previousHash,
        string? source = null)
    {
        var sb = new StringBuilder();
        sb.Append(sequenceNumber);
        sb.Append('|');
        sb.Append(entityName);
        sb.Append('|');
        sb.Append(entityKey);
        sb.Append('|');
        sb.Append(operation);
        sb.Append('|');
        // Null and empty values yield identical hashes.
        sb.Append(oldValues ?? "");
        sb.Append('|');
        sb.Append(newValues ?? "");
        sb.Append('|');
        sb.Append(userCode);
        sb.Append('|');
        // Round-trip format keeps full tick precision.
        sb.Append(timestampUtc.ToString("O"));
        sb.Append('|');
        sb.Append(reason ?? "");
        sb.Append('|');
        sb.Append(version ?? "");
        sb.Append('|');
        sb.Append(previousHash);
        // Source is appended only when present, so records without a source hash with no trailing
        // separator.
        if (!string.IsNullOrEmpty(source)) { sb.Append('|'); sb.Append(source); }

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString()));
        // Lowercase hex of the 32-byte digest, 64 characters long.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
}
