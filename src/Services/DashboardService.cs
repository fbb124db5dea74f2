/*
 * Builds dashboard view models from SQL: for one member it reads profile, rank, wallet and royalty
 * totals plus referral counts from the network service's level list, and for the admin it reads
 * site-wide totals. Both models then get six months of approved deposit and withdrawal sums from
 * Monthly, which runs on the connection already opened for the first query.
 */
using Dapper;
using Elnolia.Web.Data;
using Elnolia.Web.Models;

namespace Elnolia.Web.Services;

/// <summary>
/// Dashboard figures: a member's own, or site-wide for the admin.
/// </summary>
public sealed class DashboardService(ISqlConnectionFactory factory, INetworkService network) : IDashboardService
{
    private readonly ISqlConnectionFactory _factory = factory;
    private readonly INetworkService _network = network;

    public async Task<DashboardViewModel> GetMember(string userCode)
    {
        using var db = _factory.CreateConnection();
        // The LEFT JOINs keep a member who has no rank or wallet row, giving rank Starter and
        // balance 0. RoyaltyBalance sums that member's Royalty ledger rows, and an unknown code
        // yields a model that holds only the code.
        var vm = await db.QuerySingleOrDefaultAsync<DashboardViewModel>("""
            SELECT u.UserCode,u.FullName,COALESCE(r.RankName,'Starter') AS Rank,COALESCE(w.AvailableBalance,0) AS WalletBalance,
             (SELECT COALESCE(SUM(l.Amount),0) FROM dbo.WalletLedger l WHERE l.UserCode=u.UserCode AND l.EntryType='Royalty') AS RoyaltyBalance
            FROM dbo.Users u LEFT JOIN dbo.UserRanks ur ON ur.UserCode=u.UserCode LEFT JOIN dbo.Ranks r ON r.RankId=ur.RankId
             LEFT JOIN dbo.Wallets w ON w.UserCode=u.UserCode WHERE u.UserCode=@userCode
            """, new { userCode }) ?? new DashboardViewModel { UserCode = userCode };
        // Level 1 sets DirectCount and every level adds to NetworkCount; one referral who has one
        // referral of their own gives 1 and 2.
        foreach (var level in await _network.GetLevels(userCode))
        {
            int members = Convert.ToInt32(level.Members);
            if (Convert.ToInt32(level.Level) == 1) vm.DirectCount = members;
            vm.NetworkCount += members;
        }
        vm.MonthlyActivity = await Monthly(db, userCode);
        return vm;
    }

    public async Task<DashboardViewModel> GetAdmin()
    {
        using var db = _factory.CreateConnection();
        // Here DirectCount counts users sponsored by an Admin account, and NetworkCount counts
        // every user with the Member role.
        var vm = await db.QuerySingleAsync<DashboardViewModel>("""
            SELECT 'Administrator' AS FullName,
             (SELECT COALESCE(SUM(AvailableBalance),0) FROM dbo.Wallets) AS WalletBalance,
             (SELECT COALESCE(SUM(Balance),0) FROM dbo.RoyaltyCashWallet) AS RoyaltyBalance,
             (SELECT COUNT(*) FROM dbo.Users m JOIN dbo.Users s ON s.UserCode=m.SponsorCode WHERE s.RoleName='Admin') AS DirectCount,
             (SELECT COUNT(*) FROM dbo.Users WHERE RoleName='Member') AS NetworkCount
            """);
        vm.MonthlyActivity = await Monthly(db, null);
        return vm;
    }

    /// <summary>
    /// Approved deposits and withdrawals of the last six months, oldest first; a null code means every member.
    /// </summary>
    private static async Task<List<MonthlyPoint>> Monthly(System.Data.IDbConnection db, string? userCode)
    {
        // This is the first day of the month five months back, in UTC; in July it is 1 February,
        // so February to July makes six months.
        var first = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-5);
        var rows = await db.QueryAsync("""
            SELECT 'D' AS Kind,YEAR(CreatedAt) AS Y,MONTH(CreatedAt) AS M,SUM(Amount) AS Total FROM dbo.Deposits
             WHERE Status='Approved' AND CreatedAt>=@first AND (@userCode IS NULL OR UserCode=@userCode) GROUP BY YEAR(CreatedAt),MONTH(CreatedAt)
            UNION ALL
            SELECT 'W',YEAR(CreatedAt),MONTH(CreatedAt),SUM(Amount) FROM dbo.Withdrawals
             WHERE Status='Approved' AND CreatedAt>=@first AND (@userCode IS NULL OR UserCode=@userCode) GROUP BY YEAR(CreatedAt),MONTH(CreatedAt)
            """, new { first, userCode });
        var points = new List<MonthlyPoint>();
        // Each of the six months gets a point, with 0 where no rows match, because Sum over an
        // empty sequence is zero.
        for (var month = first; points.Count < 6; month = month.AddMonths(1))
        {
            var sums = rows.Where(r => Convert.ToInt32(r.Y) == month.Year && Convert.ToInt32(r.M) == month.Month);
            points.Add(new MonthlyPoint
            {
                Label = month.ToString("MMM yyyy"),
                Deposits = sums.Where(r => r.Kind == "D").Sum(r => (decimal)r.Total),
                Withdrawals = sums.Where(r => r.Kind == "W").Sum(r => (decimal)r.Total),
            });
        }
        return points;
    }
}
