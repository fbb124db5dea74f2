/*
 * Serves the admin dashboard page. Index awaits the admin model from the injected dashboard
 * service and renders it with the default view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Services;

namespace Elnolia.Web.Areas.Admin.Controllers;

[Area("Admin")]
[Authorize(Policy = "AdminOnly")]
public class DashboardController : Controller
{
    private IDashboardService _dashboard;

    public DashboardController(IDashboardService dashboard)
    { _dashboard = dashboard; }

    public async Task<IActionResult> Index()
    {
        var model = await _dashboard.GetAdmin();
        return View(model);
    }
}
