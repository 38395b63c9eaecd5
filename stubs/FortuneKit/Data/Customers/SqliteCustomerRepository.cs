/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the customer ledger in the program's SQLite
 * database. Table customers holds one row per customer (birth date and time nullable); table
 * reading_sessions holds the reading history with a foreign key ON DELETE CASCADE, so deleting a
 * customer deletes its sessions. Times are stored as UTC round-trip text, so text order is time
 * order. Every value goes into SQL as a parameter.
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

/// <summary>顧客台帳と鑑定履歴の保存先。</summary>
public interface ICustomerRepository
{
    /// <summary>テーブルがなければ作る。</summary>
    Task InitializeAsync();

    /// <summary>氏名またはふりがなで検索する（空文字なら全件）。</summary>
    Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query);

    /// <summary>顧客を登録する。</summary>
    Task<CustomerDetailDto> CreateAsync(CreateCustomerRequest request);

    /// <summary>顧客を削除する（鑑定履歴も削除される）。</summary>
    Task DeleteAsync(string customerId);

    /// <summary>鑑定履歴を一件記録する。</summary>
    Task<ReadingSessionDto> CreateReadingSessionAsync(CreateReadingSessionRequest request);

    /// <summary>顧客の鑑定履歴を新しい順に返す。</summary>
    Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit);
}

/// <summary>SQLite に保存する顧客台帳。</summary>
public sealed class SqliteCustomerRepository : ICustomerRepository
{
    private const string DateFormat = "yyyy-MM-dd";
    private const string TimeFormat = "HH:mm:ss";

    private readonly ISqliteConnectionFactory _connections;

    /// <summary>接続の作り手を受け取る。</summary>
    public SqliteCustomerRepository(ISqliteConnectionFactory connections) => _connections = connections;

    /// <inheritdoc />
    public async Task InitializeAsync()
    {
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS customers (
                customer_id  TEXT PRIMARY KEY,
                display_name TEXT NOT NULL,
                kana         TEXT NOT NULL DEFAULT '',
                birth_date   TEXT NULL,
                birth_time   TEXT NULL,
                gender       INTEGER NOT NULL DEFAULT 0,
                contact      TEXT NOT NULL DEFAULT '',
                memo         TEXT NOT NULL DEFAULT '',
                created_at   TEXT NOT NULL,
                updated_at   TEXT NOT NULL
            );
            CREATE TABLE IF NOT EXISTS reading_sessions (
                session_id    TEXT PRIMARY KEY,
                customer_id   TEXT NOT NULL REFERENCES customers(customer_id) ON DELETE CASCADE,
                rule_set_id   TEXT NOT NULL,
                theme         TEXT NOT NULL,
                question      TEXT NOT NULL DEFAULT '',
                chart_summary TEXT NOT NULL DEFAULT '',
                reading_text  TEXT NOT NULL DEFAULT '',
                polished_text TEXT NOT NULL DEFAULT '',
                memo          TEXT NOT NULL DEFAULT '',
                created_at    TEXT NOT NULL
            );
            CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer
                ON reading_sessions(customer_id, created_at);
            """;
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query)
    {
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT c.customer_id, c.display_name, c.kana, c.birth_date, c.birth_time, c.gender,
                   (SELECT s.theme FROM reading_sessions s
                     WHERE s.customer_id = c.customer_id
                     ORDER BY s.created_at DESC, s.rowid DESC LIMIT 1),
                   c.updated_at
              FROM customers c
             WHERE $text = ''
                OR c.display_name LIKE $pattern ESCAPE '\'
                OR c.kana LIKE $pattern ESCAPE '\'
             ORDER BY c.updated_at DESC, c.rowid DESC
             LIMIT $limit OFFSET $offset;
            """;
        var text = (query.Text ?? "").Trim();
        command.Parameters.AddWithValue("$text", text);
        command.Parameters.AddWithValue("$pattern", "%" + EscapeLike(text) + "%");
        command.Parameters.AddWithValue("$limit", Math.Max(query.Limit, 0));
        command.Parameters.AddWithValue("$offset", Math.Max(query.Offset, 0));

        var items = new List<CustomerListItemDto>();
        await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            items.Add(new CustomerListItemDto(
                reader.GetString(0),
                reader.GetString(1),
                reader.GetString(2),
                ReadDate(reader, 3),
                ReadTime(reader, 4),
                (Gender)reader.GetInt32(5),
                reader.IsDBNull(6) ? "" : reader.GetString(6),
                ParseTimestamp(reader.GetString(7))));
        }
        return items;
    }

    /// <inheritdoc />
    public async Task<CustomerDetailDto> CreateAsync(CreateCustomerRequest request)
    {
        var customerId = Guid.NewGuid().ToString("N");
        var now = DateTimeOffset.UtcNow;
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO customers (customer_id, display_name, kana, birth_date, birth_time, gender, contact, memo, created_at, updated_at)
            VALUES ($id, $name, $kana, $birthDate, $birthTime, $gender, $contact, $memo, $now, $now);
            """;
        command.Parameters.AddWithValue("$id", customerId);
        AddCustomerValues(command, request, now);
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        return new CustomerDetailDto(customerId);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(string customerId)
    {
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM customers WHERE customer_id = $id;";
        command.Parameters.AddWithValue("$id", customerId);
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ReadingSessionDto> CreateReadingSessionAsync(CreateReadingSessionRequest request)
    {
        var sessionId = Guid.NewGuid().ToString("N");
        var now = DateTimeOffset.UtcNow;
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO reading_sessions (session_id, customer_id, rule_set_id, theme, question, chart_summary, reading_text, polished_text, memo, created_at)
            VALUES ($id, $customerId, $ruleSetId, $theme, $question, $chartSummary, $readingText, $polishedText, $memo, $now);
            """;
        command.Parameters.AddWithValue("$id", sessionId);
        command.Parameters.AddWithValue("$customerId", request.CustomerId);
        command.Parameters.AddWithValue("$ruleSetId", request.RuleSetId ?? "");
        command.Parameters.AddWithValue("$theme", request.Theme ?? "");
        command.Parameters.AddWithValue("$question", request.Question ?? "");
        command.Parameters.AddWithValue("$chartSummary", request.ChartSummary ?? "");
        command.Parameters.AddWithValue("$readingText", request.ReadingText ?? "");
        command.Parameters.AddWithValue("$polishedText", request.PolishedText ?? "");
        command.Parameters.AddWithValue("$memo", request.Memo ?? "");
        command.Parameters.AddWithValue("$now", FormatTimestamp(now));
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        return new ReadingSessionDto(request.RuleSetId ?? "", request.Theme ?? "", now);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit)
    {
        await using var connection = await _connections.OpenConnectionAsync().ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT rule_set_id, theme, created_at
              FROM reading_sessions
             WHERE customer_id = $customerId
             ORDER BY created_at DESC, rowid DESC
             LIMIT $limit;
            """;
        command.Parameters.AddWithValue("$customerId", customerId);
        command.Parameters.AddWithValue("$limit", Math.Max(limit, 0));

        var sessions = new List<ReadingSessionDto>();
        await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            sessions.Add(new ReadingSessionDto(
                reader.GetString(0),
                reader.GetString(1),
                ParseTimestamp(reader.GetString(2))));
        }
        return sessions;
    }

    /// <summary>Binds the customer columns of the insert.</summary>
    private static void AddCustomerValues(SqliteCommand command, CreateCustomerRequest request, DateTimeOffset now)
    {
        command.Parameters.AddWithValue("$name", request.DisplayName ?? "");
        command.Parameters.AddWithValue("$kana", request.Kana ?? "");
        command.Parameters.AddWithValue("$birthDate",
            request.BirthDate == default ? DBNull.Value : request.BirthDate.ToString(DateFormat, CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("$birthTime",
            request.BirthTime is { } time ? time.ToString(TimeFormat, CultureInfo.InvariantCulture) : DBNull.Value);
        command.Parameters.AddWithValue("$gender", (int)request.Gender);
        command.Parameters.AddWithValue("$contact", request.Contact ?? "");
        command.Parameters.AddWithValue("$memo", request.Memo ?? "");
        command.Parameters.AddWithValue("$now", FormatTimestamp(now));
    }

    /// <summary>Escapes LIKE wildcards so the search text matches literally.</summary>
    private static string EscapeLike(string text) =>
        text.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

    private static DateOnly ReadDate(SqliteDataReader reader, int ordinal) =>
        reader.IsDBNull(ordinal)
            ? default
            : DateOnly.ParseExact(reader.GetString(ordinal), DateFormat, CultureInfo.InvariantCulture);

    private static TimeOnly? ReadTime(SqliteDataReader reader, int ordinal) =>
        reader.IsDBNull(ordinal)
            ? null
            : TimeOnly.ParseExact(reader.GetString(ordinal), TimeFormat, CultureInfo.InvariantCulture);

    /// <summary>UTC round-trip text, so that ORDER BY on the text is ORDER BY on the time.</summary>
    private static string FormatTimestamp(DateTimeOffset value) =>
        value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);

    private static DateTimeOffset ParseTimestamp(string text) =>
        DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
}
