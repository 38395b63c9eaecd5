using RikujinPro.Core.Domain;

namespace RikujinPro.Core.Services;

/// <summary>課の上神(天盤)と下神(地盤)の組。</summary>
internal readonly record struct KaPair(Branch Upper, Branch Lower);
