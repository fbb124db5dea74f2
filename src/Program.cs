/*
 * Builds and runs the web host with MVC views, a connection factory chosen from configuration, the
 * scoped account, dashboard, network and finance services, and cookie sign-in with two role
 * policies. It then sets up the middleware pipeline and the area and default routes.
 */
using Elnolia.Web.Data;
using Elnolia.Web.Services;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews();
// With no MariaDb connection string, SqlConnectionFactory is registered; any non-empty value
// registers the MariaDB factory instead.
if (string.IsNullOrEmpty(builder.Configuration.GetConnectionString("MariaDb")))
    builder.Services.AddSingleton<ISqlConnectionFactory, SqlConnectionFactory>();
else
    builder.Services.AddSingleton<ISqlConnectionFactory, MariaDbConnectionFactory>();
builder.Services.AddScoped<IAccountService, AccountService>();
builder.Services.AddScoped<IDashboardService, DashboardService>();
builder.Services.AddScoped<INetworkService, NetworkService>();
builder.Services.AddScoped<IFinanceService, FinanceService>();
builder.Services.AddAuthentication("ElnoliaCookie").AddCookie("ElnoliaCookie", o =>
{
    o.LoginPath = "/Account/Login";
    o.AccessDeniedPath = "/Account/AccessDenied";
});
builder.Services.AddAuthorization(o =>
{
    o.AddPolicy("AdminOnly", p => p.RequireRole("Admin"));
    // Admin accounts also pass MemberOnly, because either role satisfies it.
    o.AddPolicy("MemberOnly", p => p.RequireRole("Member", "Admin"));
});

var app = builder.Build();
app.UseExceptionHandler("/Home/Error");
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
// Comes before the default route so that paths such as /Admin/Dashboard reach an existing area; an
// area path with no controller goes to Dashboard.
app.MapControllerRoute("areas", "{area:exists}/{controller=Dashboard}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.Run();

public partial class Program { }
