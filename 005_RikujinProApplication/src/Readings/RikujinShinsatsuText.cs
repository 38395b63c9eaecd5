/*
 * The display text of one 神殺 hit as a reading shows it: the hit's id and branch from the chart,
 * with the name and meaning from the text master.
 */
using RikujinPro.Core.Domain;

namespace RikujinPro.Application.Readings;

/// <summary>神殺の表示テキスト。</summary>
/// <param name="Id">神殺ID。</param>
/// <param name="Name">神殺名。</param>
/// <param name="Branch">神殺の乗る支。</param>
/// <param name="Meaning">神殺の意味。</param>
public sealed record RikujinShinsatsuText(string Id, string Name, Branch Branch, string Meaning);
