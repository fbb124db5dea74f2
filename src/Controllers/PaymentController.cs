/*
 * Member money pages: a deposit with a payment screenshot, a withdrawal request and the
 * transaction history, each keyed to the "UserCode" claim and passed to the finance service.
 * Deposit gathers every validation error before returning, then saves the screenshot under the web
 * root with a random name and records its URL path. Any failure from the withdrawal service
 * becomes one generic form error.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Models;
using Elnolia.Web.Services;
namespace Elnolia.Web.Controllers;
[Authorize(Policy="MemberOnly")]
public class PaymentController(IFinanceService finance,IWebHostEnvironment env):Controller
{
	private readonly IFinanceService _finance = finance; private readonly IWebHostEnvironment _env = env;

    [HttpGet] public IActionResult Deposit()=>View(new DepositViewModel());
    [HttpPost,ValidateAntiForgeryToken,RequestSizeLimit(5_000_000)]
    public async Task<IActionResult> Deposit(DepositViewModel model)
    {
        // Errors are added instead of returning early, so the form shows every problem at once;
        // 99.99, for example, fails the minimum of 100.
        if(model.Amount<100)ModelState.AddModelError(nameof(model.Amount),"Minimum deposit is ₹100.");
        if(string.IsNullOrWhiteSpace(model.TransactionId))ModelState.AddModelError(nameof(model.TransactionId),"Transaction ID is required.");
        if(model.Screenshot is null||model.Screenshot.Length==0)ModelState.AddModelError(nameof(model.Screenshot),"Payment screenshot is required.");
        // Only the extension of the uploaded name is compared, without regard to case: "photo.PNG"
        // passes and "scan.pdf" fails.
        if(model.Screenshot is not null)
        {
            string[] allowed={".jpg",".jpeg",".png",".webp"};
            if(!allowed.Contains(Path.GetExtension(model.Screenshot.FileName).ToLowerInvariant()))ModelState.AddModelError(nameof(model.Screenshot),"Upload JPG, PNG or WEBP only.");
        }
        if(!ModelState.IsValid)return View(model);
        // The file goes under WebRootPath, and the value stored later is the matching
        // "/uploads/payments/<name>" path, not the disk path.
        string folder=Path.Combine(_env.WebRootPath,"uploads","payments");Directory.CreateDirectory(folder);
        // Screenshot is non-null here because a null upload added a model error and returned
        // above.
        string safeName=$"{Guid.NewGuid():N}{Path.GetExtension(model.Screenshot!.FileName).ToLowerInvariant()}";
        // The stream is disposed before the deposit is recorded, so the file is closed by the time
        // its path is saved.
        await using(var stream=System.IO.File.Create(Path.Combine(folder,safeName)))
            await model.Screenshot.CopyToAsync(stream);
        await _finance.CreateDeposit(User.FindFirst("UserCode")!.Value,model.Amount,model.TransactionId.Trim(),"/uploads/payments/"+safeName);
        TempData["Success"]="Deposit submitted for admin verification.";return RedirectToAction(nameof(History));
    }
    [HttpGet] public IActionResult Withdraw()=>View(new WithdrawViewModel());
    [HttpPost,ValidateAntiForgeryToken] public async Task<IActionResult> Withdraw(WithdrawViewModel model)
    {
        // Only amounts of zero or less are rejected here; a service exception, such as for an
        // amount above the balance, is caught below.
        if(model.Amount<=0)ModelState.AddModelError(nameof(model.Amount),"Enter an amount greater than zero.");
        if(!ModelState.IsValid)return View(model);
        try
        {
            await _finance.CreateWithdrawal(User.FindFirst("UserCode")!.Value,model.Amount,model.Remarks);
            TempData["Success"]="Withdrawal request submitted. The 10% royalty charge is calculated by the database transaction.";
            return RedirectToAction(nameof(History));
        }
        catch(Exception)
        {ModelState.AddModelError(string.Empty,"Unable to submit withdrawal. Check available wallet balance and try again.");return View(model);}
    }
    /// <summary>
    /// type defaults to "All" and is passed to the service unchanged.
    /// </summary>
    public async Task<IActionResult> History(string type="All")=>View(await _finance.GetTransactions(User.FindFirst("UserCode")!.Value,type));
}
