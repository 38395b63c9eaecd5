/*
 * Keeps a PEM-encoded public key for licence checking as a compiled-in constant, so changing the
 * key means rebuilding.
 */
namespace RikujinPro.Application.Licensing;

public static class RikujinLicensing
{
    public const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEiC/Lje2RzUSdIaTCiBgPIUt6koJx\n" +
        "XJquxjMBrnTI5IcK+p0P16dNMDhgy5DFC93n6ibVJ3gc67zHeFzsJ60doA==\n" +
        "-----END PUBLIC KEY-----\n";
}
