/*
 * Shows a signed-in member their own wallet. The balance comes from dbo.Wallets and the ledger
 * rows come from dbo.sp_Member_MyWalletLedger, both keyed by the member's UserCode claim.
 */
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Data;

namespace Elnolia.Web.Controllers;

[Authorize(Policy = "MemberOnly")]
public class WalletController : Controller
{
    private ISqlConnectionFactory _connectionFactory;

    public WalletController(ISqlConnectionFactory factory)
    { _connectionFactory = factory; }

    public async Task<IActionResult> Index()
    {
        var code = User.FindFirst("UserCode")?.Value;
        // Without a UserCode claim there is no member to look up, so the request is forbidden
        // before any query runs.
        if (string.IsNullOrWhiteSpace(code)) return Forbid();
        using var db = _connectionFactory.CreateConnection();
        var balance = await db.QuerySingleOrDefaultAsync<decimal?>(
            "SELECT AvailableBalance FROM dbo.Wallets WHERE UserCode=@UserCode",
            new { UserCode = code });
        var rows = await db.QueryAsync("dbo.sp_Member_MyWalletLedger",
            new { UserCode = code }, commandType: System.Data.CommandType.StoredProcedure);
        // A member with no wallet row gets a null balance, which is shown as 0.
        ViewBag.Balance = balance.GetValueOrDefault();
        return View(rows);
    }
}
