/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the licence use cases the program resolves.
 * The manual activation request is base64url (no padding) of the UTF-8 JSON
 * {"licenseKey": <product id>, "machineHash": <hash of the machine information>}, the form the
 * seller's command decodes; the hash is the one the licence manager computes for this PC.
 * Activation and the status check go through ILicenseManager, which verifies every token against
 * the program's public key.
 */
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;

namespace FortuneKit.Application.Operations;

/// <summary>手動認証の申請コード。</summary>
/// <param name="RequestCode">販売者へ送る申請コード。</param>
public sealed record ManualActivationRequest(string RequestCode);

/// <summary>手動認証の申請コードを作る。</summary>
public sealed class CreateManualActivationRequestUseCase
{
    /// <summary>製品 ID とマシン情報から申請コードを作る。</summary>
    /// <param name="productId">ライセンスキー欄に入れる製品 ID。</param>
    /// <param name="machineInfo">マシン情報（マシン名|ユーザー名）。</param>
    public ManualActivationRequest Execute(string productId, string machineInfo)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string>
        {
            ["licenseKey"] = productId,
            ["machineHash"] = LicenseMachine.Hash(machineInfo),
        });
        var code = Convert.ToBase64String(json).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return new ManualActivationRequest(code);
    }
}

/// <summary>認証キーでライセンス認証する。</summary>
public sealed class ActivateLicenseUseCase
{
    private readonly ILicenseManager _manager;

    /// <summary>認証マネージャーを受け取る。</summary>
    public ActivateLicenseUseCase(ILicenseManager manager) => _manager = manager;

    /// <summary>認証キーを検証し、正しければ保存する。</summary>
    public LicenseStatus Execute(string token) => _manager.Activate(token);
}

/// <summary>現在のライセンス認証状態を調べる。</summary>
public sealed class GetLicenseStatusUseCase
{
    private readonly ILicenseManager _manager;

    /// <summary>認証マネージャーを受け取る。</summary>
    public GetLicenseStatusUseCase(ILicenseManager manager) => _manager = manager;

    /// <summary>保存済みの認証キーを検証して状態を返す。</summary>
    public LicenseStatus Execute() => _manager.GetStatus();
}
