/*
 * Handles sign-in, sign-up and sign-out for members and administrators with cookie authentication
 * under the "ElnoliaCookie" scheme. Both login posts trim and upper-case the entered ID and pass
 * it with the password to the account service. They then build a claims identity from the result
 * and issue an eight-hour, non-persistent cookie. The admin form also rejects any account whose
 * role is not "Admin". Joining creates an account through the service and sends the user to the
 * member login with the new ID in TempData.
 */
using Microsoft.AspNetCore.Authentication; using Microsoft.AspNetCore.Mvc; using Elnolia.Web.Services; using System.Security.Claims; using Elnolia.Web.Models;
namespace Elnolia.Web.Controllers;
public class AccountController(IAccountService accountService):Controller
{
    private readonly IAccountService _accountService = accountService;

	[HttpGet] public IActionResult Login() => View(new LoginViewModel()); [HttpPost,ValidateAntiForgeryToken]
    public async Task<IActionResult> Login(LoginViewModel model)
    {
        if(!ModelState.IsValid)return View(model);
        // Upper-casing lets "abc12345" and "ABC12345" reach the service as the same code; UserCode
        // cannot be null here because the model defaults it to "" and validation has already
        // required it.
        var result=await _accountService.ValidateLogin(model.UserCode.Trim().ToUpperInvariant(),model.Password);
        if(!result.Ok){ModelState.AddModelError("",result.Error);return View(model);}
        // Role falls back to "Member" when the service returns none, so every signed-in principal
        // has a role claim. The code appears both as NameIdentifier and as the custom "UserCode"
        // claim that the other controllers read.
        var claims=new List<Claim>{new(ClaimTypes.NameIdentifier,result.UserCode!),new(ClaimTypes.Name,result.FullName!),new("UserCode",result.UserCode!),new(ClaimTypes.Role,result.Role??"Member")};
        var identity=new ClaimsIdentity(claims,"ElnoliaCookie");
        // IsPersistent=false makes this a session cookie, while ExpiresUtc still caps the ticket
        // at eight hours from sign-in.
        await HttpContext.SignInAsync("ElnoliaCookie",new ClaimsPrincipal(identity),new AuthenticationProperties{IsPersistent=false,AllowRefresh=true,ExpiresUtc=DateTimeOffset.UtcNow.AddHours(8)});
        bool isAdmin=string.Equals(result.Role,"Admin",StringComparison.OrdinalIgnoreCase);
        // The role comparison ignores case, so "admin" also gets returnUrl "Admin"; every other
        // role gets an empty returnUrl.
        return RedirectToAction("Index","Dashboard",new{returnUrl=isAdmin?"Admin":""});
    }
    [HttpGet] public IActionResult AdminLogin()=>View(new LoginViewModel());
    [HttpPost,ValidateAntiForgeryToken] public async Task<IActionResult> AdminLogin(LoginViewModel model)
    {
        if(!ModelState.IsValid)return View(model);
        var r=await _accountService.ValidateLogin(model.UserCode.Trim().ToUpperInvariant(),model.Password);
        // A wrong password and a non-admin role produce the same message, so the form does not
        // reveal which check failed.
        if(!r.Ok||!string.Equals(r.Role,"Admin",StringComparison.OrdinalIgnoreCase)){ModelState.AddModelError("","Invalid admin ID or password, or this account is not an administrator.");return View(model);}
        // The role claim is written as the literal "Admin", whatever casing the service returned.
        var claims=new List<Claim>{new(ClaimTypes.NameIdentifier,r.UserCode!),new(ClaimTypes.Name,r.FullName!),new("UserCode",r.UserCode!),new(ClaimTypes.Role,"Admin")};
        var identity=new ClaimsIdentity(claims,"ElnoliaCookie");
        await HttpContext.SignInAsync("ElnoliaCookie",new ClaimsPrincipal(identity),new AuthenticationProperties{IsPersistent=false,AllowRefresh=true,ExpiresUtc=DateTimeOffset.UtcNow.AddHours(8)});
        return RedirectToAction("Index","Dashboard",new{returnUrl="Admin"});
    }
    [HttpGet] public IActionResult Join()=>View(new JoinViewModel());
    [HttpPost,ValidateAntiForgeryToken] public async Task<IActionResult> Join(JoinViewModel model)
    {
        if(!ModelState.IsValid)return View(model);
        var r=await _accountService.Join(model.SponsorId.Trim().ToUpperInvariant(),model.FullName.Trim(),model.Email.Trim(),model.Mobile.Trim(),model.Password);
        if(!r.Created){ModelState.AddModelError("",r.Error);return View(model);}
        TempData["Success"]="Your Elnolia ID is "+r.UserCode+". Keep it safe; you can log in with this ID.";return RedirectToAction(nameof(Login));
    }
    [HttpPost,ValidateAntiForgeryToken] public async Task<IActionResult> Logout()
    {
        // The role is captured before signing out, so the redirect depends on the role held when
        // logout was requested.
        bool wasAdmin=User.IsInRole("Admin");
        await HttpContext.SignOutAsync("ElnoliaCookie");
        // These headers tell browsers and proxies not to cache the logout response.
        Response.Headers["Cache-Control"]="no-store, no-cache, must-revalidate";Response.Headers["Pragma"]="no-cache";Response.Headers["Expires"]="0";
        return wasAdmin?RedirectToAction(nameof(AdminLogin),"Account",new{returnUrl=""}):RedirectToAction(nameof(Login),"Account",new{returnUrl=""});
    }
    public IActionResult AccessDenied()=>View();
}
