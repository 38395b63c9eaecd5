/*
 * Wraps a client list item with an observable selection flag and display text, for picking
 * compatibility targets.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RikujinPro.Presentation.Models;

/// <summary>相性診断の対象選択チェック付き。</summary>
public sealed partial class SelectableMember(CustomerListItem customer) : ObservableObject
{
    public CustomerListItem Customer { get; } = customer;

    /// <summary>
    /// The toolkit generates an IsSelected property that raises change notification.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public string DisplayName => Customer.DisplayName;

    public string BirthLabel => $"{Customer.BirthDate:yyyy/MM/dd}・{Customer.GenderLabel}";
}
