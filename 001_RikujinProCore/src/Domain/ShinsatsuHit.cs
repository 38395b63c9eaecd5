namespace RikujinPro.Core.Domain;

/// <summary>実装済み神殺（本命式二柱干支への適用）の1件</summary>
public sealed record ShinsatsuHit(string Id, string Name, Branch Branch);
