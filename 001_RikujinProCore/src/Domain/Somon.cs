namespace RikujinPro.Core.Domain;

/// <summary>９つの総合判定。</summary>
public enum Somon { Zokkoku, Hiyo, Shogai, Yokoku, Bosei, Besseki, Hassen, Fukugin, Hengin }
