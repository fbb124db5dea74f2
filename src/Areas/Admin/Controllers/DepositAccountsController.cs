/*
 * Lets administrators list, create and edit the rows of dbo.DepositAccounts through Dapper, using
 * a connection from the injected factory. Index loads every row newest first and, when an id is
 * given, also loads that row for editing, which the view reads from ViewBag.EditAccount. Save can
 * first store an uploaded QR image under the web root. It then updates the row when an id is
 * posted, or inserts a new one otherwise, and redirects back to Index with a TempData message.
 */
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Data;

namespace Elnolia.Web.Areas.Admin.Controllers;

[Area("Admin")]
[Authorize(Policy = "AdminOnly")]
public class DepositAccountsController : Controller
{
    private ISqlConnectionFactory _connectionFactory;
    private IWebHostEnvironment _environment;

    public DepositAccountsController(ISqlConnectionFactory factory, IWebHostEnvironment env)
    { _connectionFactory = factory; _environment = env; }

    public async Task<IActionResult> Index(int? id)
    {
        using var db = _connectionFactory.CreateConnection();
        var rows = await db.QueryAsync("SELECT * FROM dbo.DepositAccounts ORDER BY DepositAccountId DESC");
        // Without an id, EditAccount stays unset; an id that matches no row sets it to null.
        if (id.HasValue) ViewBag.EditAccount = await db.QuerySingleOrDefaultAsync(
            "SELECT * FROM dbo.DepositAccounts WHERE DepositAccountId=@Id", new { Id = id.Value });
        return View(rows);
    }

    /// <summary>
    /// The framework refuses request bodies over 5,000,000 bytes and posts without a valid
    /// antiforgery token before the action runs.
    /// </summary>
    [HttpPost, ValidateAntiForgeryToken, RequestSizeLimit(5_000_000)]
    public async Task<IActionResult> Save(int? depositAccountId, string displayName, string? upiId,
        string? accountHolder, string? bankName, string? accountNumber, string? ifsc,
        string? branchName, bool isActive, IFormFile? qrImage)
    {
        string? qrPath = null;
        if (qrImage is { Length: > 0 })
        {
            // The extension is lowercased, so "Photo.JPG" gives ".jpg" and passes the allow-list.
            // A disallowed type ends the save with no file written and no row changed.
            var ext = Path.GetExtension(qrImage.FileName).ToLowerInvariant();
            if (!new[] { ".png", ".jpg", ".jpeg", ".webp" }.Contains(ext))
            { TempData["Info"] = "QR image must be PNG, JPG or WEBP."; return RedirectToAction(nameof(Index)); }
            var folder = Path.Combine(_environment.WebRootPath, "uploads", "deposit-qr"); Directory.CreateDirectory(folder);
            // A 32-character hex GUID plus the extension gives each stored file a new name, so the
            // client's file name is never used on disk.
            var name = Guid.NewGuid().ToString("N") + ext;
            using (var stream = System.IO.File.Create(Path.Combine(folder, name)))
            {
                await qrImage.CopyToAsync(stream);
                // qrPath holds the web-relative URL, not the disk path. It stays null when no file
                // was posted.
                qrPath = "/uploads/deposit-qr/" + name;
            }
        }

        using var db = _connectionFactory.CreateConnection();
        // COALESCE keeps the stored QrImagePath when no new image arrives, so editing the text
        // fields keeps the existing QR. UpdatedBy comes from the UserCode claim and is null if
        // that claim is absent.
        if (depositAccountId.HasValue)
            await db.ExecuteAsync("""
                UPDATE dbo.DepositAccounts SET DisplayName=@displayName,UpiId=@upiId,
                 AccountHolder=@accountHolder,BankName=@bankName,AccountNumber=@accountNumber,IFSC=@ifsc,
                 BranchName=@branchName,IsActive=@isActive,QrImagePath=COALESCE(@qrPath,QrImagePath),
                 UpdatedBy=@admin,UpdatedAt=SYSUTCDATETIME() WHERE DepositAccountId=@depositAccountId
                """, new { depositAccountId, displayName, upiId, accountHolder, bankName, accountNumber, ifsc, branchName, isActive, qrPath, admin = User.FindFirst("UserCode")?.Value });
        else
            await db.ExecuteAsync("""
                INSERT dbo.DepositAccounts(DisplayName,UpiId,QrImagePath,AccountHolder,BankName,AccountNumber,IFSC,BranchName,IsActive,UpdatedBy)
                VALUES(@displayName,@upiId,@qrPath,@accountHolder,@bankName,@accountNumber,@ifsc,@branchName,@isActive,@admin)
                """, new { displayName, upiId, qrPath, accountHolder, bankName, accountNumber, ifsc, branchName, isActive, admin = User.FindFirst("UserCode")?.Value });
        TempData["Success"] = "Deposit account details saved.";
        return RedirectToAction(nameof(Index));
    }
}
