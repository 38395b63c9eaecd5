/*
 * Provides the seller-side license commands, which share one pattern: check the arguments, load an
 * ECDSA P-256 private key from PEM, have LicenseService sign a token, and report through Log. Log
 * writes every message both to the console and to a log file in the temp folder. GenerateKeys has
 * to run first, because the other two commands need its private key. A failed check only logs an
 * error and returns, without an exception or exit code.
 */
using FortuneKit.Licensing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RikujinPro.Desktop.Cli;

/// <summary>
/// ライセンス運用用のコマンドライン。
/// 販売者が行う鍵生成・認証キー発行など。
/// </summary>
internal static class LicenseCli
{
    /// <summary>ECDSA(P-256)鍵ペアを生成してPEMで書き出す。秘密鍵は絶対に外部へ出さないこと。</summary>
    public static void GenerateKeys(string dir)
    {
        Directory.CreateDirectory(Path.GetFullPath(dir));
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var privatePem = ecdsa.ExportPkcs8PrivateKeyPem();
        var publicPem = ecdsa.ExportSubjectPublicKeyInfoPem();
        var privPath = Path.Combine(dir, "license-private-key.pem");
        var pubPath = Path.Combine(dir, "license-public-key.pem");
        // WriteAllText overwrites existing key files in the directory without asking.
        File.WriteAllText(privPath, privatePem); // 販売者のみ保管。配布・同梱禁止。
        File.WriteAllText(pubPath, publicPem);
        Log($"秘密鍵を書き出しました（販売者のみ保管・配布禁止）: {privPath}");
        Log($"公開鍵を書き出しました（アプリへ埋め込む）: {pubPath}");
        Log("");
        Log("=== 公開鍵PEM（RikujinLicensing.PublicKeyPem へ貼り付け）===");
        // Like every Log call, the public PEM is also appended to the temp log file.
        Log(publicPem);
    }

    /// <summary>購入者の申請コード（base64url JSON: licenseKey + machineHash）から
    /// 署名済み認証キーを発行する。</summary>
    public static void IssueToken(string privateKeyPath, string requestCode, string reason, string outPath)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }
        if (string.IsNullOrWhiteSpace(requestCode))
        {
            Log("エラー: --request に顧客の申請コードを指定してください。");
            return;
        }

        // Create is called without a curve; the curve comes from the imported PEM.
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath).AsSpan());

        // Trim drops whitespace picked up when the code is pasted. A missing or non-string field
        // decodes to an empty string instead of failing.
        var (licenseKey, machineHash) = DecodeRequest(requestCode.Trim());
        var service = new LicenseService();
        // The single machine hash is passed as a one-element list, binding the token to that
        // machine.
        var compact = service.IssueToken(licenseKey, [machineHash], ecdsa, reason).Compact;

        if (!string.IsNullOrWhiteSpace(outPath))
        {
            File.WriteAllText(outPath, compact);
            Log($"認証キーを書き出しました: {outPath}");
        }
        Log("=== 認証キー（顧客へ返送）===");
        Log(compact);
        Log("");
        Log($"対象マシンハッシュ: {machineHash} / ライセンスキー: {licenseKey} / 事由: {reason}");
    }

    /// <summary>汎用ライセンスキー（PC固定なし）を一括生成してTSVに書き出す。
    /// 1列目が管理用シリアル、2列目がお客様へ渡すキー。</summary>
    public static void GenerateBatch(string privateKeyPath, int count, string outPath, string prefix)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }
        // Counts outside 1 to 100000, including zero and negatives, stop the command before the
        // key is loaded.
        if (count <= 0 || count > 100_000)
        {
            Log("エラー: --count は1〜100000で指定してください。");
            return;
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath).AsSpan());
        var service = new LicenseService();

        var sb = new System.Collections.Generic.List<string> { "serial\tlicense_key" };
        for (int i = 1; i <= count; i++)
        {
            // D5 pads the number to five digits: prefix "A" with i = 42 gives "A-00042", while
            // 100000 gives "A-100000".
            var serial = $"{prefix}-{i:D5}";
            // An empty machine list leaves the key unbound to any PC.
            var token = service.IssueToken(serial, [], ecdsa, "batch");
            sb.Add($"{serial}\t{token.Compact}");
        }

        // The default name uses local time to the second, so two runs within the same second write
        // to the same file.
        var path = string.IsNullOrWhiteSpace(outPath)
            ? Path.Combine(Path.GetTempPath(), $"license-keys-{DateTime.Now:yyyyMMdd_HHmmss}.tsv")
            : outPath;
        // The output holds the header plus count rows, with every line, including the last, ending
        // in a newline.
        File.WriteAllText(path, string.Join(Environment.NewLine, sb) + Environment.NewLine);
        Log($"汎用ライセンスキーを {count} 個生成しました（PC非固定・完全オフラインで認証可）。");
        Log($"書き出し先（TSV: 1列目=管理用シリアル, 2列目=お客様へ渡すキー）: {path}");
        Log("購入ごとに 2列目のキーを1個ずつコピーしてお渡しください。");
    }

    private static (string licenseKey, string machineHash) DecodeRequest(string requestCode)
    {
        using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(FromBase64Url(requestCode)));
        var root = doc.RootElement;
        return (
            GetProp(root, "licenseKey", "LicenseKey"),
            GetProp(root, "machineHash", "MachineHash"));
    }

    /// <summary>
    /// Tries the names in order, and the first one present with a string value wins. For example,
    /// {"LicenseKey":"X"} yields "X" when looked up as licenseKey/LicenseKey.
    /// </summary>
    private static string GetProp(JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString() ?? "";
            }
        }
        return "";
    }

    private static byte[] FromBase64Url(string value)
    {
        // Maps the base64url alphabet back to standard base64 and restores the padding. A length
        // of 10 gets (4 − 2) % 4 = 2 '=' characters; a length of 12 gets none. A length of 4n + 1
        // stays invalid and Convert throws FormatException.
        var padded = value.Replace('-', '+').Replace('_', '/');
        padded = padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '=');
        return Convert.FromBase64String(padded);
    }

    private static void Log(string message)
    {
        // Appends every message to the log, creating the file when it does not exist.
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "rikujin-license-cli.log"), message + Environment.NewLine);
        Console.WriteLine(message);
    }
}
