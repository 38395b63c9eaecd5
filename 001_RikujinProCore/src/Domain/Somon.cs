namespace RikujinPro.Core.Domain;

/// <summary>九宗門。</summary>
public enum Somon { Zokkoku, Hiyo, Shogai, Yokoku, Bosei, Besseki, Hassen, Fukugin, Hengin }
