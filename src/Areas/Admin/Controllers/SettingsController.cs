/*
 * Lets a signed-in admin change their own password. The POST validates the form, loads the active
 * Admin row for the UserCode claim and checks the current password against its BCrypt hash. It
 * then stores a fresh BCrypt hash of the new password.
 */
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Data;

namespace Elnolia.Web.Areas.Admin.Controllers;

[Area("Admin")]
[Authorize(Policy = "AdminOnly")]
public class SettingsController : Controller
{
    private readonly ISqlConnectionFactory _factory;
    public SettingsController(ISqlConnectionFactory factory) => _factory = factory;

    [HttpGet]
    public IActionResult ChangePassword() => View();

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> ChangePassword(string currentPassword,string newPassword,string confirmPassword)
    {
        // For example, a 7-character new password, or a confirmation that differs by one
        // character, re-renders the form without touching the database.
        if(string.IsNullOrWhiteSpace(currentPassword)||string.IsNullOrWhiteSpace(newPassword)||newPassword.Length<8||newPassword!=confirmPassword)
        {
            TempData["Info"]="Check current password, new password (minimum 8 characters) and confirmation.";
            return View();
        }
        var code=User.FindFirst("UserCode")?.Value;
        using var db=_factory.CreateConnection();
        // This is null when no active Admin row matches the claim, and that case gets the same
        // message as a wrong password.
        var stored=await db.QuerySingleOrDefaultAsync<string>("SELECT PasswordHash FROM dbo.Users WHERE UserCode=@UserCode AND RoleName='Admin' AND IsActive=1",new{UserCode=code});
        if(stored is null || !BCrypt.Net.BCrypt.Verify(currentPassword,stored))
        {
            TempData["Info"]="Current password is incorrect.";
            return View();
        }
        // HashPassword generates a new salt, so the stored string differs on every change, even
        // for a repeated password.
        var hash=BCrypt.Net.BCrypt.HashPassword(newPassword);
        await db.ExecuteAsync("UPDATE dbo.Users SET PasswordHash=@Hash WHERE UserCode=@UserCode",new{Hash=hash,UserCode=code});
        TempData["Success"]="Admin password changed successfully.";
        // Redirecting after success means a browser refresh does not resubmit the form.
        return RedirectToAction(nameof(ChangePassword));
    }
}
