/*
 * Data for the member dashboard: code and name, a rank that defaults to "Starter", wallet and
 * royalty balances, direct and network counts, and labelled monthly deposit and withdrawal totals.
 */
namespace Elnolia.Web.Models;

public sealed class DashboardViewModel
{
    public string UserCode { get; set; } = "";
    public string FullName { get; set; } = "";
    public string Rank { get; set; } = "Starter";
    public decimal WalletBalance { get; set; }
    public decimal RoyaltyBalance { get; set; }
    public int DirectCount { get; set; }
    public int NetworkCount { get; set; }
    public List<MonthlyPoint> MonthlyActivity { get; set; } = [];
}
public sealed class MonthlyPoint { public string Label { get; set; } = ""; public decimal Deposits { get; set; } public decimal Withdrawals { get; set; } }
