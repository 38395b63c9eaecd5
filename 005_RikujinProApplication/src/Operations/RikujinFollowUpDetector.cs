/*
 * Lists follow-up events over a window of one to three months after today: every month-general
 * switch row in the window, plus the next birthday if it falls inside. DetectAll runs Detect per
 * customer, so each customer gets the same switch events, and it merges the results sorted by
 * date, then by name.
 */
namespace RikujinPro.Application.Operations;

/// <summary>追客の「いつ動くか」を、月将と生年月日から並べて出す。</summary>
public sealed record RikujinFollowUpEvent(
    string CustomerId, string CustomerName,
    DateOnly Date, string Kind, string Title, string Detail);

public static class RikujinFollowUpKinds
{
    /// <summary>月将切替</summary>
    public const string GetsushoSwitch = "月将切替";
    /// <summary>誕生日</summary>
    public const string Birthday = "誕生日";

    /// <summary>通知欄の「表示」へ出す順。</summary>
    public static readonly IReadOnlyList<string> All = [GetsushoSwitch, Birthday];
}

public static class RikujinFollowUpDetector
{
    /// <summary>1人について、今日から months か月以内のイベントを出す。決定的（同じ入力に同じ結果）。</summary>
    public static IReadOnlyList<RikujinFollowUpEvent> Detect(
        string customerId, string customerName, DateOnly? birthDate,
        DateOnly today, int months,
        IReadOnlyList<RikujinGetsushoSwitchRow> switches)
    {
        var list = new List<RikujinFollowUpEvent>();
        // Months outside 1 to 3 are clamped. AddMonths caps the day at the month's end, so
        // 2025-01-31 plus one month gives 2025-02-28.
        var until = today.AddMonths(Math.Clamp(months, 1, 3));

        foreach (var s in switches)
        {
            var moment = DateOnly.FromDateTime(s.Moment);
            // The time of day is dropped first, so a switch on today is skipped and one on the
            // until date is kept.
            if (moment <= today || moment > until) continue;
            list.Add(new RikujinFollowUpEvent(customerId, customerName, moment, RikujinFollowUpKinds.GetsushoSwitch,
                $"月将が{s.FromName}（{s.FromBranch}）から{s.ToName}（{s.ToBranch}）へ",
                $"{s.Moment:M月d日 HH:mm}・{s.TermName}"));
        }

        if (birthDate is { } b && b != default)
        {
            var next = NextBirthday(b, today);
            if (next <= until)
            {
                // This is the age reached on that birthday: born 2000-02-29 with today 2025-02-10
                // gives 2025-02-28 and age 25.
                var age = next.Year - b.Year;
                list.Add(new RikujinFollowUpEvent(customerId, customerName, next, RikujinFollowUpKinds.Birthday,
                    $"{age}歳の誕生日", $"{next:M月d日}"));
            }
        }

        // OrderBy is stable, so on the same date switch events stay ahead of the birthday.
        return list.OrderBy(e => e.Date).ToList();
    }

    /// <summary>顧客の一覧から一度に出す。日付、顧客名の順に並べる。</summary>
    public static IReadOnlyList<RikujinFollowUpEvent> DetectAll(
        IEnumerable<(string CustomerId, string Name, DateOnly BirthDate)> customers,
        DateOnly today, int months,
        IReadOnlyList<RikujinGetsushoSwitchRow> switches)
    {
        var list = new List<RikujinFollowUpEvent>();
        foreach (var (customerId, name, birthDate) in customers)
            list.AddRange(Detect(customerId, name, birthDate == default ? null : birthDate, today, months, switches));
        return list.OrderBy(e => e.Date).ThenBy(e => e.CustomerName, StringComparer.Ordinal).ToList();
    }

    public static DateOnly NextBirthday(DateOnly birthDate, DateOnly today)
    {
        // 2月29日生まれは、平年は2月28日に来る。
        static DateOnly At(int year, int month, int day) => new(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
        var next = At(today.Year, birthDate.Month, birthDate.Day);
        // A birthday falling on today counts as passed, so the result is always after today, moved
        // one year on.
        return next <= today ? At(today.Year + 1, birthDate.Month, birthDate.Day) : next;
    }
}
