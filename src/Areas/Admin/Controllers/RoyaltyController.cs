/*
 * Admin-only screen for a royalty cash pool. Index reads the first pool row, the rows from the
 * ledger procedure and the active Member users ranked Spartan, with their wallet balance. Fund and
 * CloseAndDistribute each call a stored procedure, passing the signed-in admin's UserCode claim.
 * Both then redirect back to Index with a TempData message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Data;
using Dapper;

namespace Elnolia.Web.Areas.Admin.Controllers;

[Area("Admin")]
[Authorize(Policy="AdminOnly")]
public class RoyaltyController:Controller
{
    private readonly ISqlConnectionFactory _factory;
    public RoyaltyController(ISqlConnectionFactory factory)=>_factory=factory;

    public async Task<IActionResult> Index(){
        using var db=_factory.CreateConnection();
        // QuerySingleAsync throws if the wallet table is empty. When several pools exist, TOP (1)
        // with ORDER BY PoolId shows only the one with the lowest PoolId.
        ViewBag.Pool=await db.QuerySingleAsync("SELECT TOP (1) PoolId, Balance FROM dbo.RoyaltyCashWallet ORDER BY PoolId");
        ViewBag.Ledger=await db.QueryAsync("dbo.sp_Admin_RoyaltyCash_Ledger",commandType:System.Data.CommandType.StoredProcedure);
        // The LEFT JOIN keeps Spartan members who have no Wallets row, and their AvailableBalance
        // comes back null.
        var members=await db.QueryAsync(@"
            SELECT u.UserCode,u.FullName,r.RankName,w.AvailableBalance
            FROM dbo.Users u
            JOIN dbo.UserRanks ur ON ur.UserCode=u.UserCode
            JOIN dbo.Ranks r ON r.RankId=ur.RankId
            LEFT JOIN dbo.Wallets w ON w.UserCode=u.UserCode
            WHERE u.RoleName='Member' AND u.IsActive=1 AND r.RankName='Spartan'
            ORDER BY u.UserCode");
        return View(members);
    }

    [HttpPost][ValidateAntiForgeryToken]
    public async Task<IActionResult> Fund(decimal amount,string sourceNote)
    {
        // A zero or negative amount, or a blank note, never reaches the procedure; for example,
        // amount 0 sends the user back to Index with the Info message.
        if(amount<=0 || string.IsNullOrWhiteSpace(sourceNote))
        {
            TempData["Info"]="Enter a positive amount and funding source/reference.";
            return RedirectToAction(nameof(Index));
        }
        using var db=_factory.CreateConnection();
        await db.ExecuteAsync("dbo.sp_Admin_RoyaltyCash_Fund",new{
            Amount=amount,
            SourceNote=sourceNote.Trim(),
            Admin=User.FindFirst("UserCode")?.Value
        },commandType:System.Data.CommandType.StoredProcedure);
        TempData["Success"]="Royalty wallet funded and ledger entry recorded.";
        return RedirectToAction(nameof(Index));
    }

    [HttpPost][ValidateAntiForgeryToken]
    public async Task<IActionResult> CloseAndDistribute()
    {
        using var db=_factory.CreateConnection();
        // The procedure must return exactly one row, because the message reads its
        // TotalDistributed and RecipientCount columns by name.
        var result=await db.QuerySingleAsync<dynamic>("dbo.sp_Admin_RoyaltyCash_CloseAndDistribute",new{Admin=User.FindFirst("UserCode")?.Value},commandType:System.Data.CommandType.StoredProcedure);
        TempData["Success"]=$"Distributed ₹{result.TotalDistributed:N2} equally to {result.RecipientCount} Spartan IDs. Royalty wallet balance is now ₹0.00.";
        return RedirectToAction(nameof(Index));
    }
}
