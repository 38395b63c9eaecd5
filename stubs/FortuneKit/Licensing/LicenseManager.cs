/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the licence manager of the installed program.
 * Activate verifies a token against the public key the program carries, requires this PC's machine
 * hash when the token names machines, and stores the accepted token at the token path (creating
 * its folder). GetStatus re-checks the stored token the same way at every start, so a token that
 * was altered, signed by another key or copied to another PC leaves the program unactivated.
 * A failed activation leaves an earlier stored token as it was.
 */
namespace FortuneKit.Licensing;

/// <summary>このPCのライセンス認証状態の確認と認証。</summary>
public interface ILicenseManager
{
    /// <summary>保存済みの認証キーを検証し、現在の認証状態を返す。</summary>
    LicenseStatus GetStatus();

    /// <summary>認証キーを検証し、正しければ保存して認証済みにする。</summary>
    LicenseStatus Activate(string token);
}

/// <summary>ライセンス認証状態。</summary>
/// <param name="IsActivated">認証済みか。</param>
/// <param name="Detail">状態または失敗理由の短い説明。</param>
public sealed record LicenseStatus(bool IsActivated, string Detail);

/// <summary>公開鍵で認証キーを検証し、トークンファイルに保存する。</summary>
public sealed class LicenseManager : ILicenseManager
{
    private readonly ILicenseService _service;
    private readonly string _publicKeyPem;
    private readonly string _tokenPath;
    private readonly Func<string> _machineInfoProvider;

    /// <summary>認証マネージャーを作る。</summary>
    /// <param name="service">認証キーの検証に使うサービス。</param>
    /// <param name="publicKeyPem">販売者の公開鍵（SPKI PEM）。</param>
    /// <param name="tokenPath">認証済みキーの保存先。</param>
    /// <param name="machineInfoProvider">マシン情報の取得元。null ならマシン名|ユーザー名。</param>
    public LicenseManager(ILicenseService service, string publicKeyPem, string tokenPath, Func<string>? machineInfoProvider)
    {
        _service = service;
        _publicKeyPem = publicKeyPem;
        _tokenPath = tokenPath;
        _machineInfoProvider = machineInfoProvider ?? LicenseMachine.CurrentMachineInfo;
    }

    /// <inheritdoc />
    public LicenseStatus GetStatus()
    {
        if (!File.Exists(_tokenPath))
        {
            return new LicenseStatus(false, "未認証（体験版）");
        }

        var result = Check(File.ReadAllText(_tokenPath).Trim());
        return result.IsActivated
            ? result
            : new LicenseStatus(false, "保存済みの認証キーを確認できません: " + result.Detail);
    }

    /// <inheritdoc />
    public LicenseStatus Activate(string token)
    {
        var compact = (token ?? "").Trim();
        var result = Check(compact);
        if (!result.IsActivated)
        {
            return result;
        }

        var fullPath = Path.GetFullPath(_tokenPath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        File.WriteAllText(fullPath, compact);
        return result;
    }

    /// <summary>Verifies the signature, then the machine binding.</summary>
    private LicenseStatus Check(string compact)
    {
        if (compact.Length == 0)
        {
            return new LicenseStatus(false, "認証キーが入力されていません。");
        }

        var check = _service.Verify(compact, _publicKeyPem);
        if (!check.IsValid || check.Payload is null)
        {
            return new LicenseStatus(false, check.Detail);
        }

        var payload = check.Payload;
        if (payload.MachineHashes.Count > 0)
        {
            var hash = LicenseMachine.Hash(_machineInfoProvider());
            if (!payload.MachineHashes.Contains(hash, StringComparer.OrdinalIgnoreCase))
            {
                return new LicenseStatus(false, "この認証キーは別のPC用です。このPCで作成した申請コードで発行を受けてください。");
            }
        }

        var binding = payload.MachineHashes.Count > 0 ? "このPC専用" : "PC非固定";
        return new LicenseStatus(true, $"認証済み（ライセンスキー: {payload.LicenseKey}、{binding}）");
    }
}
