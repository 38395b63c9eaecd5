/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the machine identity a licence token is bound
 * to. The machine information is the machine name and the user name joined by "|", and its hash is
 * the lower-case hexadecimal SHA-256 of that string in UTF-8. The activation request and the
 * licence manager both use it, so a token issued for a request matches the PC that made it.
 */
using System.Security.Cryptography;
using System.Text;

namespace FortuneKit.Licensing;

/// <summary>認証キーを結び付けるマシン情報とそのハッシュ。</summary>
public static class LicenseMachine
{
    /// <summary>このPCのマシン情報（マシン名|ユーザー名）。</summary>
    public static string CurrentMachineInfo()
        => Environment.MachineName + "|" + Environment.UserName;

    /// <summary>マシン情報のハッシュ（SHA-256 の小文字16進）。</summary>
    public static string Hash(string machineInfo)
        => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(machineInfo)));
}
