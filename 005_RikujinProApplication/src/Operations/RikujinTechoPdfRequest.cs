using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

/// <summary>手帳 PDF 生成要求。</summary>
public sealed record RikujinTechoPdfRequest(
    string CustomerName,
    RikujinTechoData Data,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
