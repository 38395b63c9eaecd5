/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the customer-ledger use cases the shell and the
 * command-line jobs call. Each hands its work to the shared ICustomerRepository; the callers
 * block on the tasks, so nothing here resumes on a captured context.
 */
using FortuneKit.Data.Customers;

namespace FortuneKit.Application.Customers;

/// <summary>顧客台帳のテーブルを用意する（何度呼んでもよい）。</summary>
public sealed class InitializeCustomerStoreUseCase(ICustomerRepository repository)
{
    /// <summary>テーブルがなければ作る。</summary>
    public async Task ExecuteAsync() =>
        await repository.InitializeAsync().ConfigureAwait(false);
}

/// <summary>顧客を氏名・ふりがなで検索する。</summary>
public sealed class SearchCustomersUseCase(ICustomerRepository repository)
{
    /// <summary>条件に合う顧客を更新の新しい順に返す。</summary>
    public async Task<IReadOnlyList<CustomerListItemDto>> ExecuteAsync(CustomerSearchQuery query) =>
        await repository.SearchAsync(query).ConfigureAwait(false);
}

/// <summary>顧客を登録する。</summary>
public sealed class CreateCustomerUseCase(ICustomerRepository repository)
{
    /// <summary>顧客を登録し、採番した ID を返す。</summary>
    public async Task<CustomerDetailDto> ExecuteAsync(CreateCustomerRequest request) =>
        await repository.CreateAsync(request).ConfigureAwait(false);
}

/// <summary>顧客情報の更新（App が登録する。呼び出す画面はまだ無い）。</summary>
public sealed class UpdateCustomerUseCase;

/// <summary>顧客を削除する（その顧客の鑑定履歴も削除される）。</summary>
public sealed class DeleteCustomerUseCase(ICustomerRepository repository)
{
    /// <summary>顧客と鑑定履歴を削除する。</summary>
    public async Task ExecuteAsync(string customerId) =>
        await repository.DeleteAsync(customerId).ConfigureAwait(false);
}

/// <summary>鑑定履歴を記録する。</summary>
public sealed class CreateReadingSessionUseCase(ICustomerRepository repository)
{
    /// <summary>鑑定履歴を一件記録し、その内容を返す。</summary>
    public async Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request) =>
        await repository.CreateReadingSessionAsync(request).ConfigureAwait(false);
}

/// <summary>顧客の鑑定履歴を読む。</summary>
public sealed class ListReadingSessionsUseCase(ICustomerRepository repository)
{
    /// <summary>顧客の鑑定履歴を新しい順に最大 limit 件返す。</summary>
    public async Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit) =>
        await repository.ListReadingSessionsAsync(customerId, limit).ConfigureAwait(false);
}
