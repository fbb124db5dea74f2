/*
 * Checks the member pages over HTTP: details, bank details, direct referrals, level counts, the
 * tree, the wallet ledger, and KYC submission and its refusals. Network builds a small fixed tree
 * for the referral tests. The wallet test writes balance and ledger rows directly through the
 * app's connection factory so that the data is known.
 */
using Dapper;
using Elnolia.Web.Data;
using Microsoft.Extensions.DependencyInjection;

namespace Elnolia.Web.Tests;

public class MemberTests
{
    /// <summary>
    /// A member with a referral and a grandchild, and a member beside them with a referral of its own.
    /// </summary>
    private static async Task<(Browser Top, string Child, string Grandchild, string Stranger)> Network()
    {
        var (top, code) = await Browser.Member();
        var child = await new Browser().Join(code, "Child");
        var grandchild = await new Browser().Join(child, "Grandchild");
        // The stranger's sponsor is another new member, so the stranger is outside top's downline
        // and must not appear on top's pages.
        var stranger = await new Browser().Join(await new Browser().Join(), "Stranger");
        return (top, child, grandchild, stranger);
    }

    [Fact]
    public async Task MyDetailsShowsTheSignedInMember()
    {
        var (member, code) = await Browser.Member();
        var page = await member.Get("/Member/MyDetails");
        Assert.Contains("Elnolia ID: " + code, page.Html);
        Assert.Contains("Name: Test Member", page.Html);
    }

    [Fact]
    public async Task BankDetailsReturnsTheFormWithTheInformationMessage()
    {
        var (member, _) = await Browser.Member();
        var page = await member.Post("/Member/BankDetails", null, "AccountHolder=Ann", "BankName=State Bank",
            "AccountNumber=123456", "Ifsc=SBIN0000001", "UpiId=ann@upi");
        // The response is expected to carry the information message and to refill the form with
        // the posted values.
        Assert.Contains("Bank detail save endpoint is ready to connect", page.Html);
        Assert.Contains("value=\"State Bank\"", page.Html);
    }

    [Fact]
    public async Task DirectListsOnlyTheMembersOwnReferrals()
    {
        var (top, child, grandchild, stranger) = await Network();
        var page = await top.Get("/Member/Direct");
        Assert.Contains($"<td>{child}</td>", page.Html);
        Assert.Contains("<td>Active</td>", page.Html);
        // Only level-1 referrals are listed, so the grandchild must be absent.
        Assert.DoesNotContain(grandchild, page.Html);
        Assert.DoesNotContain(stranger, page.Html);
    }

    [Fact]
    public async Task LevelsCountTheDownlineAtItsLevels()
    {
        var (top, _, _, _) = await Network();
        // Whitespace is removed first so the table cells can be matched as one string, whatever
        // the view's formatting.
        var cells = System.Text.RegularExpressions.Regex.Replace((await top.Get("/Member/Levels")).Html, "\\s+", "");
        Assert.Contains("<tr><td>1</td><td>1</td><td>1</td></tr><tr><td>2</td><td>1</td><td>1</td></tr></table>", cells);
    }

    [Fact]
    public async Task TreeIndentsEachMemberBelowItsSponsor()
    {
        var (top, child, grandchild, stranger) = await Network();
        var html = (await top.Get("/Member/Tree")).Html;
        // Each level is expected to indent 24px more than the level above, and the child must
        // appear before its own referral.
        Assert.Contains($"margin-left:24px\">Level 1: {child}", html);
        Assert.Contains($"margin-left:48px\">Level 2: {grandchild} Grandchild (sponsor {child})", html);
        Assert.True(html.IndexOf(child) < html.IndexOf(grandchild));
        Assert.DoesNotContain(stranger, html);
    }

    [Fact]
    public async Task WalletShowsOnlyTheMembersOwnLedgerNewestFirst()
    {
        var (member, code) = await Browser.Member();
        var other = await new Browser().Join();
        // Sets a balance of 30 and three ledger rows straight in the database. The other member's
        // row checks that the wallet page filters by member, and 'second', inserted after 'first',
        // must be listed above it.
        using (var db = Site.Shared.Services.GetRequiredService<ISqlConnectionFactory>().CreateConnection())
            await db.ExecuteAsync("""
                UPDATE dbo.Wallets SET AvailableBalance=30 WHERE UserCode=@code;
                INSERT dbo.WalletLedger(UserCode,Amount,EntryType,Reason) VALUES(@code,10,'AdminCredit','first'),(@code,20,'AdminCredit','second'),(@other,5,'AdminCredit','other');
                """, new { code, other });
        var html = (await member.Get("/Wallet")).Html;
        Assert.Contains("Available balance: 30.00", html);
        Assert.True(html.IndexOf("second") < html.IndexOf("first"));
        Assert.DoesNotContain("other", html);
    }

    [Fact]
    public async Task KycSubmissionIsStoredAndListed()
    {
        var (member, _) = await Browser.Member();
        var page = await member.Post("/Kyc", "/Kyc/Submit", "category=AddressProof", "documentType=Driving Licence", "@front=f.png", "@back=b.pdf");
        Assert.Contains("KYC documents submitted for review.", page.Html);
        Assert.Contains("<td>Driving Licence</td>", page.Html);
        Assert.Contains("<td>Pending</td>", page.Html);
    }

    /// <summary>
    /// Each data row breaks one KYC rule, so its message must appear and the document list must
    /// stay empty.
    /// </summary>
    [Theory]
    [InlineData("AddressProof", "Aadhaar Card", "f.png", null, "Address proof requires a supported document")]
    [InlineData("Identity", "PAN Card", "f.png", "b.png", "Identity proof accepts PAN Card front only.")]
    [InlineData("Identity", "PAN Card", "f.exe", null, "Only JPG, PNG or PDF files are allowed.")]
    [InlineData("BankProof", "PAN Card", "f.png", null, "Select Cancelled Cheque or Passbook Copy.")]
    public async Task KycRulesRefuseTheSubmission(string category, string type, string front, string? back, string message)
    {
        var (member, _) = await Browser.Member();
        string[] fields = ["category=" + category, "documentType=" + type, "@front=" + front];
        // The back file field is sent only when the data row gives one.
        var page = await member.Post("/Kyc", "/Kyc/Submit", back == null ? fields : [.. fields, "@back=" + back]);
        Assert.Contains(message, page.Html);
        Assert.Contains("No records.", page.Html);
    }
}
