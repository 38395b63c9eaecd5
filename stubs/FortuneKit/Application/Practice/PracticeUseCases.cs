/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the practice-book use cases (appointments and
 * revenue) the shell and the command-line jobs call. Each hands its work to the shared
 * IPracticeRepository; months are the local calendar months of this PC.
 */
using FortuneKit.Data.Practice;

namespace FortuneKit.Application.Practice;

/// <summary>予約台帳のテーブルを用意する（何度呼んでもよい）。</summary>
public sealed class InitializePracticeStoreUseCase(IPracticeRepository repository)
{
    /// <summary>テーブルがなければ作る。</summary>
    public async Task ExecuteAsync() =>
        await repository.InitializeAsync().ConfigureAwait(false);
}

/// <summary>予約を登録する。</summary>
public sealed class CreateAppointmentUseCase(IPracticeRepository repository)
{
    /// <summary>予約を登録し、採番した ID を含む内容を返す。</summary>
    public async Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request) =>
        await repository.CreateAppointmentAsync(request).ConfigureAwait(false);
}

/// <summary>予約を読む。</summary>
public sealed class ListAppointmentsUseCase(IPracticeRepository repository)
{
    /// <summary>予約日時の新しい順に最大 limit 件返す。</summary>
    public async Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit) =>
        await repository.ListAppointmentsAsync(limit).ConfigureAwait(false);
}

/// <summary>売上を集計する。</summary>
public sealed class GetRevenueSummaryUseCase(IPracticeRepository repository)
{
    /// <summary>今月・通算の件数と売上、今後の予約件数を返す。</summary>
    public async Task<RevenueSummaryDto> ExecuteAsync() =>
        await repository.GetRevenueSummaryAsync(DateTimeOffset.Now).ConfigureAwait(false);
}

/// <summary>月ごとの売上を集計する。</summary>
public sealed class GetMonthlyRevenueUseCase(IPracticeRepository repository)
{
    /// <summary>今月までの months か月分を古い月から順に返す。</summary>
    public async Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months) =>
        await repository.GetMonthlyRevenueAsync(DateTimeOffset.Now, months).ConfigureAwait(false);
}
