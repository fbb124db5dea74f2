/*
 * Handles admin money work. Wallet reporting and manual ledger adjustments go through stored
 * procedures, and pending deposits and withdrawals are reviewed through the injected finance
 * service. Each POST action checks its input, passes the acting admin's UserCode claim along with
 * the change, and then redirects to the matching list with a TempData message.
 */
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Data;
using Elnolia.Web.Services;

namespace Elnolia.Web.Areas.Admin.Controllers;

[Area("Admin")]
[Authorize(Policy = "AdminOnly")]
public class PaymentController : Controller
{
    private IFinanceService _finance;
    private ISqlConnectionFactory _connectionFactory;

    public PaymentController(IFinanceService finance, ISqlConnectionFactory factory)
    { _finance = finance; _connectionFactory = factory; }

    [HttpGet]
    public async Task<IActionResult> Wallet()
    {
        using var db = _connectionFactory.CreateConnection();
        var rows = await db.QueryAsync("dbo.sp_Admin_Wallet_Report", commandType: System.Data.CommandType.StoredProcedure);
        return View(rows);
    }

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> WalletAdjust(string userCode, decimal amount, string entryType, string reason)
    {
        // Rejects a blank member code or reason, a zero amount and any entry type outside the four
        // listed. A positive or negative amount is accepted, and on failure nothing reaches the
        // database.
        if (string.IsNullOrWhiteSpace(userCode) || amount == 0
            || entryType is not ("AdminCredit" or "AdminDebit" or "Refund" or "Correction")
            || string.IsNullOrWhiteSpace(reason))
        { TempData["Info"] = "Enter member ID, non-zero amount, valid entry type and reason."; return RedirectToAction(nameof(Wallet)); }
        using var db = _connectionFactory.CreateConnection();
        // The member code is trimmed and uppercased, and the reason is trimmed. The admin value is
        // read with !, so this action expects the signed-in admin to carry a UserCode claim.
        await db.ExecuteAsync("dbo.sp_Admin_Wallet_Adjust",
            new { UserCode = userCode.Trim().ToUpperInvariant(), Amount = amount, EntryType = entryType, Reason = reason.Trim(), Admin = User.FindFirst("UserCode")!.Value },
            commandType: System.Data.CommandType.StoredProcedure);
        TempData["Success"] = "Wallet adjustment recorded.";
        return RedirectToAction(nameof(Wallet));
    }

    public async Task<IActionResult> Deposits()
    {
        var rows = await _finance.GetPendingDeposits();
        return View(rows);
    }

    public async Task<IActionResult> Withdrawals()
    {
        var rows = await _finance.GetPendingWithdrawals();
        return View(rows);
    }

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> DepositStatus(long id, string status, string note)
    {
        // Any status other than Approved or Rejected returns 400 before the service is called. On
        // success the message reads, for example, "Deposit approved.".
        if (status is not ("Approved" or "Rejected")) return BadRequest();
        await _finance.UpdateDepositStatus(id, status, User.FindFirst("UserCode")!.Value, note);
        TempData["Success"] = $"Deposit {status.ToLowerInvariant()}.";
        return RedirectToAction(nameof(Deposits));
    }

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> WithdrawalStatus(long id, string status, string note)
    {
        // The same status gate as for deposits, so "Rejected" produces "Withdrawal rejected.".
        if (status is not ("Approved" or "Rejected")) return BadRequest();
        await _finance.UpdateWithdrawalStatus(id, status, User.FindFirst("UserCode")!.Value, note);
        TempData["Success"] = $"Withdrawal {status.ToLowerInvariant()}.";
        return RedirectToAction(nameof(Withdrawals));
    }
}
