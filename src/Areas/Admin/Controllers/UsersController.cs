/*
 * Admin-only member management: lists members, edits a member's name, email, mobile and optional
 * password, activates pending IDs with a plan, and switches member status. Each action opens its
 * own connection from the injected factory and disposes it when the action ends. Every read and
 * write on dbo.Users here is limited to rows whose RoleName is 'Member'. POST actions report
 * through TempData and then redirect, so the message shows on the next rendered page.
 */
namespace Elnolia.Web.Areas.Admin.Controllers;
using System.Data; using Dapper; using Microsoft.AspNetCore.Authorization; using Microsoft.AspNetCore.Mvc; using Elnolia.Web.Data;
[Area("Admin"), Authorize(Policy="AdminOnly")] public class UsersController:Controller{readonly ISqlConnectionFactory connectionFactory;public UsersController(ISqlConnectionFactory factory){connectionFactory=factory;}
/// <summary>
/// The stored procedure's rows come back as dynamic objects and go straight to the view.
/// </summary>
public async Task<IActionResult> Index(){using var db=connectionFactory.CreateConnection();var rows=await db.QueryAsync("dbo.sp_Admin_Users_List",commandType:CommandType.StoredProcedure);return View(rows);}

[HttpGet]
public async Task<IActionResult> Edit(string id)
{
    if(string.IsNullOrWhiteSpace(id))return BadRequest();
    using var db=connectionFactory.CreateConnection();
    // Parameterized lookup that matches id exactly as given, with no trimming or case change; a
    // missing or non-member row gives 404.
    var row=await db.QuerySingleOrDefaultAsync("SELECT UserCode,FullName,Email,Mobile FROM dbo.Users WHERE UserCode=@UserCode AND RoleName='Member'",new{UserCode=id});
    if(row==null)return NotFound();
    return View(row);
}

[HttpPost, ValidateAntiForgeryToken]
public async Task<IActionResult> Edit(string userCode,string fullName,string email,string mobile,string? newPassword)
{
    // Any blank required field sends the admin back to Index, not to the edit form.
    if(string.IsNullOrWhiteSpace(userCode)||string.IsNullOrWhiteSpace(fullName)||string.IsNullOrWhiteSpace(email)||string.IsNullOrWhiteSpace(mobile))
    {
        TempData["Info"]="Name, email and mobile are required.";
        return RedirectToAction("Index");
    }

    using var db=connectionFactory.CreateConnection();
    // The key is trimmed and upper-cased, so " ab12 " matches "AB12"; if no member row matches,
    // nothing changes and the success message is still shown.
    await db.ExecuteAsync("UPDATE dbo.Users SET FullName=@FullName,Email=@Email,Mobile=@Mobile\n            WHERE UserCode=@UserCode AND RoleName='Member'",new{UserCode=userCode.Trim().ToUpperInvariant(),FullName=fullName.Trim(),Email=email.Trim(),Mobile=mobile.Trim()});

    if(!string.IsNullOrWhiteSpace(newPassword))
    {
        // The details update above has already run, so a short password redirects to Edit with the
        // details saved and the password unchanged.
        if(newPassword.Length<8)
        {
            TempData["Info"]="New password must be at least 8 characters.";
            return RedirectToAction("Edit", new{id=userCode});
        }
        // BCrypt makes a new salt on each call, so the same password gives a different hash each
        // time.
        var hash=BCrypt.Net.BCrypt.HashPassword(newPassword);
        await db.ExecuteAsync("UPDATE dbo.Users SET PasswordHash=@Hash WHERE UserCode=@UserCode AND RoleName='Member'",new{Hash=hash,UserCode=userCode.Trim().ToUpperInvariant()});
    }

    TempData["Success"]="Member details updated. Passwords are stored as secure hashes and cannot be decrypted.";
    return RedirectToAction("Index");
}

/// <summary>
/// Plans are passed through ViewBag so the view can offer them beside the pending members.
/// </summary>
public async Task<IActionResult> ActiveIds(){using var db=connectionFactory.CreateConnection();var members=await db.QueryAsync("dbo.sp_Admin_Users_PendingActivation",commandType:CommandType.StoredProcedure);var plans=await db.QueryAsync("dbo.sp_Admin_Plans_List",commandType:CommandType.StoredProcedure);ViewBag.Plans=plans;return View(members);}
/// <summary>
/// A planId of zero or less is rejected; AdminCode is null when the signed-in user has no UserCode
/// claim.
/// </summary>
[HttpPost, ValidateAntiForgeryToken]
public async Task<IActionResult> Activate(string userCode,int planId){if(string.IsNullOrWhiteSpace(userCode)||planId<=0){TempData["Info"]="Select a valid member ID and plan.";return RedirectToAction("ActiveIds");}using var db=connectionFactory.CreateConnection();await db.ExecuteAsync("dbo.sp_Admin_User_ActivateWithPlan",new{UserCode=userCode.Trim().ToUpperInvariant(),PlanId=planId,AdminCode=User.FindFirst("UserCode")?.Value},commandType:CommandType.StoredProcedure);TempData["Success"]="ID "+userCode+" activated and plan assigned.";return RedirectToAction("ActiveIds");}
/// <summary>
/// The isActive value from the form is passed to the procedure unchanged.
/// </summary>
[HttpPost, ValidateAntiForgeryToken]
public async Task<IActionResult> SetStatus(string userCode, bool isActive){if(string.IsNullOrWhiteSpace(userCode))return BadRequest();using var db=connectionFactory.CreateConnection();await db.ExecuteAsync("dbo.sp_Admin_User_SetStatus", new {UserCode=userCode.Trim().ToUpperInvariant(), IsActive=isActive, AdminCode=User.FindFirst("UserCode")?.Value}, commandType:CommandType.StoredProcedure);TempData["Success"]="Member "+userCode+" status updated.";return RedirectToAction("Index");}
}
