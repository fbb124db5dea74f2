/*
 * Works as the landing page: signed-in users are redirected to the dashboard, with returnUrl
 * "Admin" added for the Admin role, and anonymous visitors see the home view.
 */
using Microsoft.AspNetCore.Mvc;
namespace Elnolia.Web.Controllers;
public class HomeController:Controller
{
    public IActionResult Index(){if(User.Identity?.IsAuthenticated??false)return User.IsInRole("Admin")?RedirectToAction("Index","Dashboard",new{returnUrl="Admin"}):RedirectToAction("Index","Dashboard");return View();}    public IActionResult Error()=>View();
}
