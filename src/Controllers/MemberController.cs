/*
 * Member pages for personal details, bank details and the member's network. The Direct, Levels and
 * Tree pages pass the "UserCode" claim to the network service and render the rows it returns. The
 * claim is read with "!", so a missing claim throws.
 */
using Microsoft.AspNetCore.Authorization; using Microsoft.AspNetCore.Mvc; using Elnolia.Web.Models; using Elnolia.Web.Services;
namespace Elnolia.Web.Controllers;
[Authorize(Policy="MemberOnly")]
public class MemberController(INetworkService network):Controller
{
	private readonly INetworkService _network = network;

    public IActionResult MyDetails()=>View();
    [HttpGet] public IActionResult BankDetails()=>View(new BankDetailsViewModel());
    /// <summary>
    /// When the model is valid, the form is shown again with an info message; nothing is handed to
    /// a service.
    /// </summary>
    [HttpPost,ValidateAntiForgeryToken] public IActionResult BankDetails(BankDetailsViewModel model){if(!ModelState.IsValid)return View(model);TempData["Info"]="Bank detail save endpoint is ready to connect; add your verification policy before enabling payouts.";return View(model);}
    public async Task<IActionResult> Direct()=>View(await _network.GetDirect(User.FindFirst("UserCode")!.Value));
    public async Task<IActionResult> Levels()=>View(await _network.GetLevels(User.FindFirst("UserCode")!.Value));
    public async Task<IActionResult> Tree()=>View(await _network.GetTree(User.FindFirst("UserCode")!.Value));
}
