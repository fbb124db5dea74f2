/*
 * Lists deposit account rows for any signed-in member by calling a stored procedure with no
 * parameters and passing its dynamic rows straight to the view, so every caller gets the same
 * list.
 */
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Data;
using System.Data;

namespace Elnolia.Web.Controllers;

[Authorize(Policy = "MemberOnly")]
public class DepositInfoController(ISqlConnectionFactory factory) : Controller
{
    private readonly ISqlConnectionFactory _factory = factory;

	public async Task<IActionResult> Index()
    {
        using var db = _factory.CreateConnection();
        var rows = await db.QueryAsync("dbo.sp_Member_DepositAccounts", commandType: CommandType.StoredProcedure);
        return View(rows);
    }
}
