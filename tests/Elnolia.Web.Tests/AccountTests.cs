/*
 * Drives the site over HTTP with the test Browser helper to check the landing page, joining,
 * member and admin sign-in, logout, access denial and dashboard counts. Each test creates its own
 * members through Join or Browser.Member, and the assertions read the final URL, status and HTML
 * of each response.
 */
using System.Net;

namespace Elnolia.Web.Tests;

public class AccountTests
{
    [Fact]
    public async Task LandingPageLinksVisitorsAndSendsSignedInUsersToTheirDashboard()
    {
        var home = await new Browser().Get("/");
        Assert.Contains("href=\"/Account/Join\"", home.Html);
        Assert.Contains("href=\"/Account/Login\"", home.Html);
        Assert.Contains("href=\"/Account/AdminLogin\"", home.Html);
        var (member, _) = await Browser.Member();
        // A signed-in user who requests / is expected to end on /Dashboard; the admin's URL also
        // carries returnUrl=Admin.
        Assert.Equal("/Dashboard", (await member.Get("/")).Url);
        Assert.Equal("/Dashboard?returnUrl=Admin", (await (await Browser.AdminSignedIn()).Get("/")).Url);
        Assert.Contains("Something went wrong", (await new Browser().Get("/Home/Error")).Html);
    }

    [Fact]
    public async Task JoinShowsTheNewIdOnTheLoginPage()
    {
        var page = await new Browser().JoinPage();
        Assert.Equal("/Account/Login", page.Url);
        Assert.Matches("Your Elnolia ID is EL\\d{6}\\.", page.Html);
    }

    [Fact]
    public async Task JoinWithAnUnknownSponsorReturnsTheForm()
    {
        // A sponsor code with no active user returns the form with Join's sponsor error.
        Assert.Contains("Sponsor ID was not found or is inactive.", (await new Browser().JoinPage("ZZ999999")).Html);
    }

    [Fact]
    public async Task MemberLogsInToTheDashboardButNotWithAWrongPassword()
    {
        var browser = new Browser();
        var code = await browser.Join();
        var wrong = await browser.Login(code, "Wrong-password");
        Assert.Equal("/Account/Login", wrong.Url);
        Assert.Contains("Invalid Elnolia ID or password.", wrong.Html);
        // The correct login uses the lowercased ID, so the ID lookup is expected to ignore case;
        // Starter is the rank shown while the member has no rank row.
        var page = await browser.Login(code.ToLowerInvariant());
        Assert.Equal("/Dashboard", page.Url);
        Assert.Contains($"({code}) - rank Starter", page.Html);
    }

    [Fact]
    public async Task AdminLoginLeadsToTheAdminDashboardAndRefusesMembers()
    {
        var admin = new Browser();
        var page = await admin.AdminLogin();
        Assert.Equal("/Dashboard?returnUrl=Admin", page.Url);
        Assert.Contains("href=\"/Admin/Dashboard\"", page.Html);
        Assert.Equal(HttpStatusCode.OK, (await admin.Get("/Admin/Dashboard")).Status);

        var (member, code) = await Browser.Member();
        // A member's valid credentials posted to the admin login form are refused.
        var refused = await member.Login(code, Site.Password, "/Account/AdminLogin");
        Assert.Contains("this account is not an administrator", refused.Html);
    }

    [Fact]
    public async Task LogoutReturnsToTheMatchingLoginAndMembersAreDeniedAdminPages()
    {
        var (member, _) = await Browser.Member();
        // A role failure goes to the AccessDenied path set in Program, with the requested path
        // URL-encoded in ReturnUrl.
        Assert.Equal("/Account/AccessDenied?ReturnUrl=%2FAdmin%2FDashboard", (await member.Get("/Admin/Dashboard")).Url);
        // Members log out to /Account/Login and admins to /Account/AdminLogin, and after logout
        // the member's browser can no longer reach /Dashboard.
        Assert.StartsWith("/Account/Login", (await member.Post("/Dashboard", "/Account/Logout")).Url);
        Assert.StartsWith("/Account/Login", (await member.Get("/Dashboard")).Url);

        var admin = await Browser.AdminSignedIn();
        Assert.StartsWith("/Account/AdminLogin", (await admin.Post("/Dashboard", "/Account/Logout")).Url);
    }

    [Fact]
    public async Task DashboardsCountTheDirectReferralsAndTheWholeDownline()
    {
        var (top, code) = await Browser.Member();
        var (_, middleCode) = await Browser.Member(code);
        // Chains top, middle and a third member under middle, so top has one direct referral and
        // two members in its network.
        await new Browser().Join(middleCode);
        var page = await top.Get("/Dashboard");
        Assert.Contains("<th>Direct referrals</th><td>1</td>", page.Html);
        Assert.Contains("<th>Network</th><td>2</td>", page.Html);
        Assert.Contains("<th>Wallet balance</th><td>0.00</td>", page.Html);

        var admin = await (await Browser.AdminSignedIn()).Get("/Admin/Dashboard");
        Assert.Matches("<th>Network</th><td>[1-9]\\d*</td>", admin.Html);
        // The admin page must show the current month's label, because Monthly always ends with the
        // current month.
        Assert.Contains(DateTime.UtcNow.ToString("MMM yyyy"), admin.Html);
    }
}
