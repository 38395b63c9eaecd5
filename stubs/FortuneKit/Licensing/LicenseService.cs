/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the licence token service. A token is
 * base64url(UTF-8 payload JSON) + "." + base64url(ES256 signature in IEEE P1363 form, 64 bytes)
 * over the ASCII bytes of the first segment. The payload names the licence key, the machine
 * hashes it is bound to (none = any PC), the reason and the time of issue. Signing needs the
 * seller's private key; verifying needs only the public key (SPKI PEM).
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FortuneKit.Licensing;

/// <summary>ライセンス認証キー（署名付きトークン）の発行と検証。</summary>
public interface ILicenseService
{
    /// <summary>ライセンスキーと対象マシンハッシュ（空なら PC 非固定）を署名して認証キーを発行する。</summary>
    LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa privateKey, string reason);

    /// <summary>認証キーの形式と署名を公開鍵（SPKI PEM）で検証する。マシンの照合は行わない。</summary>
    LicenseTokenCheck Verify(string compact, string publicKeyPem);
}

/// <summary>認証キーの中身。</summary>
/// <param name="Version">形式の版（1）。</param>
/// <param name="LicenseKey">ライセンスキー（申請時の製品 ID、または一括発行のシリアル）。</param>
/// <param name="MachineHashes">対象マシンのハッシュ。空なら PC 非固定。</param>
/// <param name="Reason">発行事由。</param>
/// <param name="IssuedAt">発行日時。</param>
public sealed record LicensePayload(
    [property: JsonPropertyName("v")] int Version,
    [property: JsonPropertyName("licenseKey")] string LicenseKey,
    [property: JsonPropertyName("machineHashes")] IReadOnlyList<string> MachineHashes,
    [property: JsonPropertyName("reason")] string Reason,
    [property: JsonPropertyName("issuedAt")] DateTimeOffset IssuedAt);

/// <summary>発行した認証キー。</summary>
/// <param name="Compact">顧客へ渡す文字列（payload.signature）。</param>
public sealed record LicenseToken(string Compact);

/// <summary>認証キーの検証結果。</summary>
/// <param name="IsValid">形式と署名が正しいか。</param>
/// <param name="Payload">正しいときの中身。</param>
/// <param name="Detail">正しくないときの理由。</param>
public sealed record LicenseTokenCheck(bool IsValid, LicensePayload? Payload, string Detail);

/// <summary>ECDSA P-256 / SHA-256 で認証キーを署名・検証する。</summary>
public sealed class LicenseService : ILicenseService
{
    /// <inheritdoc />
    public LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa privateKey, string reason)
    {
        var payload = new LicensePayload(1, licenseKey, machineHashes.ToArray(), reason, DateTimeOffset.UtcNow);
        var body = ToBase64Url(JsonSerializer.SerializeToUtf8Bytes(payload));
        // SignData without a format argument gives the IEEE P1363 form (r || s, 64 bytes for P-256).
        var signature = privateKey.SignData(Encoding.ASCII.GetBytes(body), HashAlgorithmName.SHA256);
        return new LicenseToken(body + "." + ToBase64Url(signature));
    }

    /// <inheritdoc />
    public LicenseTokenCheck Verify(string compact, string publicKeyPem)
    {
        var parts = compact.Split('.');
        if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
        {
            return new LicenseTokenCheck(false, null, "認証キーの形式が正しくありません。");
        }

        byte[] payloadBytes;
        byte[] signature;
        try
        {
            payloadBytes = FromBase64Url(parts[0]);
            signature = FromBase64Url(parts[1]);
        }
        catch (FormatException)
        {
            return new LicenseTokenCheck(false, null, "認証キーの形式が正しくありません。");
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(publicKeyPem.AsSpan());
        if (!ecdsa.VerifyData(Encoding.ASCII.GetBytes(parts[0]), signature, HashAlgorithmName.SHA256))
        {
            return new LicenseTokenCheck(false, null, "認証キーの署名を確認できません（この製品用のキーではありません）。");
        }

        LicensePayload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<LicensePayload>(payloadBytes);
        }
        catch (JsonException)
        {
            payload = null;
        }
        if (payload is null || payload.LicenseKey is null)
        {
            return new LicenseTokenCheck(false, null, "認証キーの内容を読み取れません。");
        }
        return new LicenseTokenCheck(true, payload with { MachineHashes = payload.MachineHashes ?? [] }, "");
    }

    private static string ToBase64Url(byte[] bytes)
        => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] FromBase64Url(string value)
    {
        var padded = value.Replace('-', '+').Replace('_', '/');
        padded = padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '=');
        return Convert.FromBase64String(padded);
    }
}
