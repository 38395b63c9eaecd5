namespace RikujinPro.Rulesets;

/// <summary>渉害法の選択。</summary>
public enum ShogaiMethod { Shinsen, Kojo, Mokou, Kizai }
