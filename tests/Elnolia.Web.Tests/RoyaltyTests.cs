/*
 * Exercises the admin deposit-account and royalty-pool pages. Accounts with QR images are saved
 * and edited, and only active ones reach members. The pool is funded and then split among
 * activated members. Pool figures and recipient counts are read from the pages, not assumed,
 * because earlier tests leave their own balance and members in the shared database.
 */
using System.Text.RegularExpressions;

namespace Elnolia.Web.Tests;

public class RoyaltyTests
{
    /// <summary>
    /// Joins and signs in a new member, then has the admin activate it on plan 2. Such members are
    /// the ones the royalty page lists and distribution pays, unlike members who only joined.
    /// </summary>
    private static async Task<(Browser Browser, string Code)> Spartan(Browser admin)
    {
        var member = await Browser.Member();
        await admin.Post("/Admin/Users/ActiveIds", "/Admin/Users/Activate", "userCode=" + member.Code, "planId=2");
        return member;
    }

    /// <summary>
    /// Parses the first group of pattern as a decimal; when nothing matches, the empty string makes
    /// the parse throw.
    /// </summary>
    private static decimal Amount(string html, string pattern) => decimal.Parse(Regex.Match(html, pattern).Groups[1].Value);

    [Fact]
    public async Task DepositAccountIsAddedEditedAndShownToMembersWithItsQrImage()
    {
        var admin = await Browser.AdminSignedIn();
        // A random six-character suffix keeps the name unique among accounts left by earlier runs.
        var name = "Bank " + Guid.NewGuid().ToString("N")[..6];
        var page = await admin.Post("/Admin/DepositAccounts", "/Admin/DepositAccounts/Save", "DisplayName=" + name, "IFSC=SBIN0001", "isActive=true", "@qrImage=QR.PNG");
        var id = Regex.Match(page.Html, $"<td>(\\d+)</td>\\s*<td>{name}</td>").Groups[1].Value;
        Assert.Contains($"value=\"{name}\"", (await admin.Get("/Admin/DepositAccounts?id=" + id)).Html);
        // The edit sends no image, yet the row must still show the QR saved before, so a save
        // without a file keeps the old one.
        page = await admin.Post("/Admin/DepositAccounts?id=" + id, "/Admin/DepositAccounts/Save", "depositAccountId=" + id, "DisplayName=Edited " + name, "isActive=true");
        // The lazy [^$]*? spans the cells and line breaks between the name and the image.
        Assert.Matches($"<td>{id}</td>\\s*<td>Edited {name}</td>[^$]*?<img src=\"/uploads/deposit-qr/\\w+\\.png\"", page.Html);
        await admin.Post("/Admin/DepositAccounts", "/Admin/DepositAccounts/Save", "DisplayName=Hidden " + name, "isActive=false");
        var html = (await (await Browser.Member()).Browser.Get("/DepositInfo")).Html;
        Assert.Matches($"<td>Edited {name}</td>[^$]*?<img src=\"/uploads/deposit-qr/\\w+\\.png\"", html);
        Assert.DoesNotContain("Hidden " + name, html);
    }

    [Fact]
    public async Task DepositAccountRefusesAQrImageOfAnotherType()
    {
        var admin = await Browser.AdminSignedIn();
        var page = await admin.Post("/Admin/DepositAccounts", "/Admin/DepositAccounts/Save", "DisplayName=Gif account", "isActive=true", "@qrImage=qr.gif");
        Assert.Contains("QR image must be PNG, JPG or WEBP.", page.Html);
        Assert.DoesNotContain("Gif account", page.Html);
    }

    [Fact]
    public async Task RoyaltyPageListsThePoolItsLedgerAndTheSpartanMembers()
    {
        var admin = await Browser.AdminSignedIn();
        var (_, spartan) = await Spartan(admin);
        var starter = await new Browser().Join();
        var page = await admin.Get("/Admin/Royalty");
        Assert.Contains($"<td>{spartan}</td>", page.Html);
        Assert.DoesNotContain(starter, page.Html);
        Assert.Contains("Pool balance: ", page.Html);
    }

    [Fact]
    public async Task FundAddsToThePoolWithALedgerRow()
    {
        var admin = await Browser.AdminSignedIn();
        var before = Amount((await admin.Get("/Admin/Royalty")).Html, "Pool balance: ([\\d,.]+)");
        // The note is sent with spaces around it and must be stored trimmed.
        var page = await admin.Post("/Admin/Royalty", "/Admin/Royalty/Fund", "amount=25.50", "sourceNote= Company share ");
        Assert.Equal(before + 25.50m, Amount(page.Html, "Pool balance: ([\\d,.]+)"));
        Assert.Matches("<td>Fund</td>\\s*<td>25.50</td>\\s*<td>Company share</td>", page.Html);
        // Zero, a negative amount and a blank note are each refused and leave the pool where the
        // valid fund put it.
        foreach (var fields in new[] { new[] { "amount=0", "sourceNote=Note" }, ["amount=-5", "sourceNote=Note"], ["amount=5", "sourceNote= "] })
        {
            page = await admin.Post("/Admin/Royalty", "/Admin/Royalty/Fund", fields);
            Assert.Contains("Enter a positive amount and funding source/reference.", page.Html);
            Assert.Equal(before + 25.50m, Amount(page.Html, "Pool balance: ([\\d,.]+)"));
        }
    }

    [Fact]
    public async Task DistributionSharesThePoolEquallyAmongSpartanMembers()
    {
        var admin = await Browser.AdminSignedIn();
        var (first, _) = await Spartan(admin);
        var (second, _) = await Spartan(admin);
        await admin.Post("/Admin/Royalty", "/Admin/Royalty/Fund", "amount=100.01", "sourceNote=Month end");
        var pool = Amount((await admin.Get("/Admin/Royalty")).Html, "Pool balance: ([\\d,.]+)");
        var page = await admin.Post("/Admin/Royalty", "/Admin/Royalty/CloseAndDistribute");
        var recipients = (int)Amount(page.Html, "equally to (\\d+) Spartan IDs");
        // Each share is cut down to whole cents and the remainder stays in the pool. For example,
        // 100.01 over 2 members gives 50.005, floored to 50.00, so 100.00 is paid and 0.01 is
        // left.
        var share = Math.Floor(pool / recipients * 100) / 100;
        Assert.Equal(share * recipients, Amount(page.Html, "Distributed ₹([\\d,.]+)"));
        Assert.Equal(pool - share * recipients, Amount(page.Html, "Pool balance: ([\\d,.]+)"));
        Assert.Contains("<td>Distribution</td>", page.Html);
        // These members are new, so their dashboard royalty equals this single share.
        Assert.Contains($"<th>Royalty</th><td>{share:N2}</td>", (await first.Get("/Dashboard")).Html);
        Assert.Contains($"<th>Royalty</th><td>{share:N2}</td>", (await second.Get("/Dashboard")).Html);
        Assert.Contains("<td>Royalty</td>", (await second.Get("/Wallet")).Html);
    }
}
