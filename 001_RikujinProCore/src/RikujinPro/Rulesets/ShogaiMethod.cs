namespace RikujinPro.Rulesets;

/// <summary>障害式用神の選択。</summary>
public enum ShogaiMethod { Shinsen, Kojo, Mokou, Kizai }
