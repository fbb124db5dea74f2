/*
 * Exercises the admin pages over HTTP: the member list, member editing, activation with a plan,
 * deactivation, the admin's own password change, and the network and level reports. Each test
 * signs in its own admin browser and joins its own members. The password test changes the shared
 * admin password and restores it at its end.
 */
using System.Net;

namespace Elnolia.Web.Tests;

public class AdminTests
{
    /// <summary>
    /// Posts the member edit form with the given name and new password and fixed email and mobile
    /// values.
    /// </summary>
    private static Task<Page> Edit(Browser admin, string code, string name, string password)
        => admin.Post("/Admin/Users/Edit/" + code, null, "userCode=" + code, "fullName=" + name, "email=e@example.com", "mobile=9000000000", "newPassword=" + password);

    private static Task<Page> SetStatus(Browser admin, string code, bool active)
        => admin.Post("/Admin/Users", "/Admin/Users/SetStatus", "userCode=" + code, "isActive=" + active);

    [Fact]
    public async Task MembersListEachMemberWithEditAndStatusActions()
    {
        var code = await new Browser().Join();
        var page = await (await Browser.AdminSignedIn()).Get("/Admin/Users");
        // A member joined without a sponsor argument is expected in the list with Site.Admin in
        // the column after its name.
        Assert.Matches($"<td>{code}</td>\\s*<td>Test Member</td>\\s*<td>{Site.Admin}</td>", page.Html);
        Assert.Contains($"href=\"/Admin/Users/Edit/{code}\"", page.Html);
        Assert.Contains("<button>Deactivate</button>", page.Html);
    }

    [Fact]
    public async Task EditSavesTheProfileAndANewPassword()
    {
        var admin = await Browser.AdminSignedIn();
        var code = await new Browser().Join();
        Assert.Contains("Member details updated.", (await Edit(admin, code, "Renamed Member", "Changed-pass1")).Html);
        Assert.Contains("value=\"Renamed Member\"", (await admin.Get("/Admin/Users/Edit/" + code)).Html);
        Assert.Equal("/Dashboard", (await new Browser().Login(code, "Changed-pass1")).Url);
    }

    [Fact]
    public async Task EditWithATooShortPasswordKeepsTheProfileChange()
    {
        var admin = await Browser.AdminSignedIn();
        var code = await new Browser().Join();
        var page = await Edit(admin, code, "Short Pass", "short");
        Assert.Contains("New password must be at least 8 characters.", page.Html);
        Assert.Contains("value=\"Short Pass\"", page.Html);
        // The profile change is kept while the five-character password is refused, so the member
        // still signs in with the original password.
        Assert.Equal("/Dashboard", (await new Browser().Login(code)).Url);
    }

    [Fact]
    public async Task ActivationWithAPlanGivesThePlansRank()
    {
        var admin = await Browser.AdminSignedIn();
        var (member, code) = await Browser.Member();
        // The new member is listed on ActiveIds until it is activated with plan 2; it then drops
        // off the list and its dashboard shows rank Spartan, while plan 99 ends in a 500 response.
        Assert.Contains($"<td>{code}</td>", (await admin.Get("/Admin/Users/ActiveIds")).Html);
        var page = await admin.Post("/Admin/Users/ActiveIds", "/Admin/Users/Activate", "userCode=" + code, "planId=2");
        Assert.Contains($"ID {code} activated and plan assigned.", page.Html);
        Assert.DoesNotContain($"<td>{code}</td>", page.Html);
        Assert.Contains($"({code}) - rank Spartan", (await member.Get("/Dashboard")).Html);
        page = await admin.Post("/Admin/Users/ActiveIds", "/Admin/Users/Activate", "userCode=" + code, "planId=99");
        Assert.Equal(HttpStatusCode.InternalServerError, page.Status);
    }

    [Fact]
    public async Task DeactivatedMemberCannotLogInUntilActivatedAgain()
    {
        var admin = await Browser.AdminSignedIn();
        var code = await new Browser().Join();
        var page = await SetStatus(admin, code, false);
        Assert.Contains("<button>Activate</button>", page.Html);
        // The inactive message appears only after the password check passes, so this login uses
        // the member's correct password.
        Assert.Contains("This ID is inactive.", (await new Browser().Login(code)).Html);
        await SetStatus(admin, code, true);
        Assert.Equal("/Dashboard", (await new Browser().Login(code)).Url);
    }

    [Fact]
    public async Task AdminChangesThePasswordAndLogsInWithIt()
    {
        var admin = await Browser.AdminSignedIn();
        Task<Page> Change(string current, string next, string confirm) => admin.Post("/Admin/Settings/ChangePassword", null,
            "currentPassword=" + current, "newPassword=" + next, "confirmPassword=" + confirm);
        Assert.Contains("Current password is incorrect.", (await Change("Wrong-pass1", "New-admin-1", "New-admin-1")).Html);
        // A too-short password, a mismatched confirmation and a blank password all give the same
        // validation message.
        foreach (var (next, confirm) in new[] { ("Short1", "Short1"), ("New-admin-1", "New-admin-2"), (" ", " ") })
            Assert.Contains("Check current password, new password", (await Change(Site.AdminPassword, next, confirm)).Html);
        Assert.Contains("Admin password changed successfully.", (await Change(Site.AdminPassword, "New-admin-1", "New-admin-1")).Html);
        // The old admin password now fails, and the new one leads to the admin dashboard.
        Assert.Contains("Invalid admin ID", (await new Browser().AdminLogin()).Html);
        Assert.Equal("/Dashboard?returnUrl=Admin", (await new Browser().AdminLogin("New-admin-1")).Url);
        // Restores the default admin password so that other tests signing in with
        // Site.AdminPassword keep working.
        await Change("New-admin-1", Site.AdminPassword, Site.AdminPassword);
    }

    [Fact]
    public async Task NetworkSummaryCountsDirectReferralsAndTheWholeDownline()
    {
        var code = await new Browser().Join();
        // The inner Join returns the child's code, which then sponsors a grandchild, so code has
        // one direct referral and two downline members.
        await new Browser().Join(await new Browser().Join(code));
        var page = await (await Browser.AdminSignedIn()).Get("/Admin/Network");
        Assert.Matches($"<td>{code}</td>\\s*<td>Test Member</td>\\s*<td>{Site.Admin}</td>\\s*<td>1</td>\\s*<td>2</td>", page.Html);
    }

    [Fact]
    public async Task LevelReportCountsTheRootsDownlineByLevel()
    {
        var admin = await Browser.AdminSignedIn();
        var code = await new Browser().Join();
        await new Browser().Join(await new Browser().Join(code));
        // The root is sent lowercased and padded with spaces, so the report is expected to trim it
        // and match it regardless of case; levels 1 and 2 then hold one member each.
        var page = await admin.Post("/Admin/Network/Levels", null, $"rootUserCode= {code.ToLowerInvariant()} ");
        Assert.Contains("Downline of " + code, page.Html);
        Assert.Matches("<td>1</td>\\s*<td>1</td>\\s*<td>1</td>\\s*</tr>\\s*<tr>\\s*<td>2</td>\\s*<td>1</td>", page.Html);
        page = await admin.Post("/Admin/Network/Levels", null, "rootUserCode= ");
        // A blank root shows no report.
        Assert.DoesNotContain("Downline of", page.Html);
    }
}
