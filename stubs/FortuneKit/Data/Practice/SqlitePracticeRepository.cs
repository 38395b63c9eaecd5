/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the practice book in the program's SQLite
 * database. Table appointments keeps each appointment's time as ISO text with its offset
 * (scheduled_at) and as UTC ticks (scheduled_utc) for ordering and month ranges. Revenue is the sum
 * of appointment fees: this local month, all time and month by month. Every value goes into SQL as
 * a parameter.
 */
using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;

namespace FortuneKit.Data.Practice;

/// <summary>予約と売上の保存先。</summary>
public interface IPracticeRepository
{
    /// <summary>テーブルがなければ作る。</summary>
    Task InitializeAsync();

    /// <summary>予約を登録する。</summary>
    Task<AppointmentDto> CreateAppointmentAsync(CreateAppointmentRequest request);

    /// <summary>予約日時の新しい順に最大 limit 件返す。</summary>
    Task<IReadOnlyList<AppointmentDto>> ListAppointmentsAsync(int limit);

    /// <summary>now の月・通算の件数と売上、now 以降の予約件数を返す。</summary>
    Task<RevenueSummaryDto> GetRevenueSummaryAsync(DateTimeOffset now);

    /// <summary>now の月までの months か月分の売上を古い月から順に返す。</summary>
    Task<IReadOnlyList<MonthlyRevenueDto>> GetMonthlyRevenueAsync(DateTimeOffset now, int months);
}

/// <summary>SQLite に保存する予約台帳。</summary>
public sealed class SqlitePracticeRepository : IPracticeRepository
{
    private readonly ISqliteConnectionFactory _connections;

    /// <summary>接続の作り手を受け取る。</summary>
    public SqlitePracticeRepository(ISqliteConnectionFactory connections) => _connections = connections;

    /// <inheritdoc />
    public async Task InitializeAsync()
    {
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS appointments (
                appointment_id TEXT PRIMARY KEY,
                customer_name  TEXT NOT NULL,
                scheduled_at   TEXT NOT NULL,
                scheduled_utc  INTEGER NOT NULL,
                fee            INTEGER NOT NULL DEFAULT 0,
                theme          TEXT NOT NULL DEFAULT '',
                status         TEXT NOT NULL DEFAULT '',
                memo           TEXT NOT NULL DEFAULT '',
                created_at     TEXT NOT NULL
            );
            CREATE INDEX IF NOT EXISTS ix_appointments_scheduled ON appointments(scheduled_utc);
            """;
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<AppointmentDto> CreateAppointmentAsync(CreateAppointmentRequest request)
    {
        var appointment = new AppointmentDto(
            Guid.NewGuid().ToString("N"),
            request.CustomerName ?? "",
            request.ScheduledAt,
            request.Fee,
            request.Theme ?? "",
            request.Status ?? "",
            request.Memo ?? "");
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO appointments (appointment_id, customer_name, scheduled_at, scheduled_utc, fee, theme, status, memo, created_at)
            VALUES ($id, $name, $scheduledAt, $scheduledUtc, $fee, $theme, $status, $memo, $createdAt);
            """;
        command.Parameters.AddWithValue("$id", appointment.AppointmentId);
        command.Parameters.AddWithValue("$name", appointment.CustomerName);
        command.Parameters.AddWithValue("$scheduledAt", appointment.ScheduledAt.ToString("O", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("$scheduledUtc", appointment.ScheduledAt.UtcTicks);
        command.Parameters.AddWithValue("$fee", appointment.Fee);
        command.Parameters.AddWithValue("$theme", appointment.Theme);
        command.Parameters.AddWithValue("$status", appointment.Status);
        command.Parameters.AddWithValue("$memo", appointment.Memo);
        command.Parameters.AddWithValue("$createdAt", DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        return appointment;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<AppointmentDto>> ListAppointmentsAsync(int limit)
    {
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT appointment_id, customer_name, scheduled_at, fee, theme, status, memo
              FROM appointments
             ORDER BY scheduled_utc DESC, rowid DESC
             LIMIT $limit;
            """;
        command.Parameters.AddWithValue("$limit", Math.Max(limit, 0));

        var appointments = new List<AppointmentDto>();
        await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            appointments.Add(new AppointmentDto(
                reader.GetString(0),
                reader.GetString(1),
                DateTimeOffset.Parse(reader.GetString(2), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                reader.GetInt32(3),
                reader.GetString(4),
                reader.GetString(5),
                reader.GetString(6)));
        }
        return appointments;
    }

    /// <inheritdoc />
    public async Task<RevenueSummaryDto> GetRevenueSummaryAsync(DateTimeOffset now)
    {
        var monthStart = LocalMonthStart(now.LocalDateTime.Year, now.LocalDateTime.Month);
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT
                COALESCE(SUM(CASE WHEN scheduled_utc >= $from AND scheduled_utc < $to THEN 1 ELSE 0 END), 0),
                COALESCE(SUM(CASE WHEN scheduled_utc >= $from AND scheduled_utc < $to THEN fee ELSE 0 END), 0),
                COUNT(*),
                COALESCE(SUM(fee), 0),
                COALESCE(SUM(CASE WHEN scheduled_utc >= $now THEN 1 ELSE 0 END), 0)
              FROM appointments;
            """;
        command.Parameters.AddWithValue("$from", monthStart.UtcTicks);
        command.Parameters.AddWithValue("$to", NextMonthStart(monthStart).UtcTicks);
        command.Parameters.AddWithValue("$now", now.UtcTicks);

        await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
        await reader.ReadAsync().ConfigureAwait(false);
        return new RevenueSummaryDto(
            reader.GetInt32(0),
            reader.GetInt64(1),
            reader.GetInt32(2),
            reader.GetInt64(3),
            reader.GetInt32(4));
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<MonthlyRevenueDto>> GetMonthlyRevenueAsync(DateTimeOffset now, int months)
    {
        var result = new List<MonthlyRevenueDto>();
        if (months <= 0)
        {
            return result;
        }

        var currentMonth = new DateTime(now.LocalDateTime.Year, now.LocalDateTime.Month, 1);
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        for (var back = months - 1; back >= 0; back--)
        {
            var month = currentMonth.AddMonths(-back);
            var start = LocalMonthStart(month.Year, month.Month);
            await using var command = connection.CreateCommand();
            command.CommandText = """
                SELECT COUNT(*), COALESCE(SUM(fee), 0)
                  FROM appointments
                 WHERE scheduled_utc >= $from AND scheduled_utc < $to;
                """;
            command.Parameters.AddWithValue("$from", start.UtcTicks);
            command.Parameters.AddWithValue("$to", NextMonthStart(start).UtcTicks);
            await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
            await reader.ReadAsync().ConfigureAwait(false);
            result.Add(new MonthlyRevenueDto(
                month.ToString("yyyy/MM", CultureInfo.InvariantCulture),
                reader.GetInt32(0),
                reader.GetInt64(1)));
        }
        return result;
    }

    /// <summary>Midnight of the first day of the month in this PC's time zone.</summary>
    private static DateTimeOffset LocalMonthStart(int year, int month) =>
        new(new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Local));

    private static DateTimeOffset NextMonthStart(DateTimeOffset monthStart)
    {
        var next = monthStart.LocalDateTime.AddMonths(1);
        return LocalMonthStart(next.Year, next.Month);
    }
}
