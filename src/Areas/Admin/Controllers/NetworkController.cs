/*
 * Gives administrators two network reports, each built by a stored procedure run through Dapper.
 * Index shows the rows from dbo.sp_Admin_NetworkSummary. Levels shows an empty form on GET and, on
 * POST, runs dbo.sp_Admin_Level_Report for the root member code that was entered.
 */
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Data;

namespace Elnolia.Web.Areas.Admin.Controllers;

[Area("Admin")]
[Authorize(Policy = "AdminOnly")]
public class NetworkController : Controller
{
    private ISqlConnectionFactory _connectionFactory;

    public NetworkController(ISqlConnectionFactory factory)
    { _connectionFactory = factory; }

    public async Task<IActionResult> Index()
    {
        using var db = _connectionFactory.CreateConnection();
        var rows = await db.QueryAsync("dbo.sp_Admin_NetworkSummary", commandType: System.Data.CommandType.StoredProcedure);
        return View(rows);
    }

    [HttpGet]
    public IActionResult Levels()
    {
        return View();
    }

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Levels(string rootUserCode)
    {
        // Blank input redisplays the form without touching the database.
        if (string.IsNullOrWhiteSpace(rootUserCode))
            return View();

        using var db = _connectionFactory.CreateConnection();
        // The code is trimmed and uppercased, so " ab12 " is sent as "AB12". The same ViewBag
        // value becomes the RootUserCode parameter and lets the view show it again.
        ViewBag.RootUserCode = rootUserCode.Trim().ToUpperInvariant();
        var rows = await db.QueryAsync("dbo.sp_Admin_Level_Report",
            new { ViewBag.RootUserCode }, commandType: System.Data.CommandType.StoredProcedure);
        return View(rows);
    }
}
