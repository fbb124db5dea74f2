/*
 * Shows the signed-in member's dashboard: the "UserCode" claim, or "" when it is missing, goes to
 * the dashboard service, and its result becomes the view model.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Services;
namespace Elnolia.Web.Controllers;
[Authorize(Policy="MemberOnly")]
public class DashboardController(IDashboardService dashboard):Controller
{private readonly IDashboardService _dashboard = dashboard;
 public async Task<IActionResult> Index(){var vm=await _dashboard.GetMember(User.FindFirst("UserCode")?.Value??"");return View(vm);}}
