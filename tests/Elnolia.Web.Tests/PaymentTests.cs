using System.Net;
using System.Text.RegularExpressions;

namespace Elnolia.Web.Tests;

public class PaymentTests
{
    private static Task<Page> Adjust(Browser admin, string code, string amount, string entryType = "AdminCredit", string reason = "Opening credit")
        => admin.Post("/Admin/Payment/Wallet", "/Admin/Payment/WalletAdjust", "userCode=" + code, "amount=" + amount, "entryType=" + entryType, "reason=" + reason);

    /// <summary>
    /// Finds the member's pending request on an admin list and posts the status for it.
    /// </summary>
    private static async Task<Page> Review(Browser admin, string list, string action, string code, string status)
    {
        var id = Regex.Match((await admin.Get(list)).Html, $"<td>(\\d+)</td>\\s*<td>{code}</td>").Groups[1].Value;
        return await admin.Post(list, action, "id=" + id, "status=" + status, "note=Checked");
    }

    private static Task<Page> Deposit(Browser member, string amount = "1000")
        => member.Post("/Payment/Deposit", null, "Amount=" + amount, "TransactionId=UTR42", "@Screenshot=pay.png");

    [Fact]
    public async Task DepositRequestIsStoredPendingWithItsScreenshot()
    {
        var (member, _) = await Browser.Member();
        var page = await Deposit(member);
        Assert.Equal("/Payment/History", page.Url);
        Assert.Contains("<td>UTR42</td>", page.Html);
        Assert.Contains("<td>Pending</td>", page.Html);
        Assert.Matches("<img src=\"/uploads/payments/\\w+\\.png\"", (await (await Browser.AdminSignedIn()).Get("/Admin/Payment/Deposits")).Html);
    }

    [Fact]
    public async Task DepositChecksAreShownTogether()
    {
        var (member, _) = await Browser.Member();
        var page = await member.Post("/Payment/Deposit", null, "Amount=50", "TransactionId=");
        Assert.Contains("Minimum deposit is ₹100.", page.Html);
        Assert.Contains("Transaction ID is required.", page.Html);
        Assert.Contains("Payment screenshot is required.", page.Html);
        page = await member.Post("/Payment/Deposit", null, "Amount=500", "TransactionId=UTR1", "@Screenshot=pay.gif");
        Assert.Contains("Upload JPG, PNG or WEBP only.", page.Html);
        Assert.Contains("No records.", (await member.Get("/Payment/History")).Html);
    }

    [Fact]
    public async Task ApprovedDepositCreditsTheWalletOnceAndRejectedCreditsNothing()
    {
        var admin = await Browser.AdminSignedIn();
        var (member, code) = await Browser.Member();
        await Deposit(member);
        var id = Regex.Match((await admin.Get("/Admin/Payment/Deposits")).Html, $"<td>(\\d+)</td>\\s*<td>{code}</td>").Groups[1].Value;
        await admin.Post("/Admin/Payment/Deposits", "/Admin/Payment/DepositStatus", "id=" + id, "status=Approved", "note=ok");
        await admin.Post("/Admin/Payment/Deposits", "/Admin/Payment/DepositStatus", "id=" + id, "status=Approved", "note=again");
        await Deposit(member, "300");
        await Review(admin, "/Admin/Payment/Deposits", "/Admin/Payment/DepositStatus", code, "Rejected");
        var wallet = (await member.Get("/Wallet")).Html;
        Assert.Contains("Available balance: 1,000.00", wallet);
        Assert.Single(Regex.Matches(wallet, "<td>Deposit</td>"));
        Assert.Contains("<td>Rejected</td>", (await member.Get("/Payment/History")).Html);
        Assert.Matches(DateTime.UtcNow.ToString("MMM yyyy") + "</td><td>1,000.00</td>", (await member.Get("/Dashboard")).Html);
    }

    [Fact]
    public async Task ReviewRefusesAStatusOtherThanApprovedOrRejected()
    {
        var admin = await Browser.AdminSignedIn();
        var page = await admin.Post("/Admin/Payment/Deposits", "/Admin/Payment/DepositStatus", "id=1", "status=Pending", "note=x");
        Assert.Equal(HttpStatusCode.BadRequest, page.Status);
        page = await admin.Post("/Admin/Payment/Withdrawals", "/Admin/Payment/WithdrawalStatus", "id=1", "status=Paid", "note=x");
        Assert.Equal(HttpStatusCode.BadRequest, page.Status);
    }

    [Fact]
    public async Task WithdrawalTakesTheAmountAtOnceButNotAboveTheBalance()
    {
        var (member, code) = await Browser.Member();
        await Adjust(await Browser.AdminSignedIn(), code, "500");
        var refused = await member.Post("/Payment/Withdraw", null, "Amount=500.01", "Remarks=Too much");
        Assert.Contains("Unable to submit withdrawal. Check available wallet balance", refused.Html);
        var page = await member.Post("/Payment/Withdraw", null, "Amount=200", "Remarks=Rent");
        Assert.Equal("/Payment/History", page.Url);
        Assert.Matches("<td>200.00</td>\\s*<td>180.00</td>\\s*<td>Rent</td>\\s*<td>Pending</td>", page.Html);
        var wallet = (await member.Get("/Wallet")).Html;
        Assert.Contains("Available balance: 300.00", wallet);
        Assert.Contains("<td>-200.00</td>", wallet);
    }

    [Fact]
    public async Task HistoryListsTheChosenType()
    {
        var (member, code) = await Browser.Member();
        await Adjust(await Browser.AdminSignedIn(), code, "500");
        await Deposit(member);
        await member.Post("/Payment/Withdraw", null, "Amount=100");
        var page = await member.Get("/Payment/History?type=Withdrawal");
        Assert.Contains("<option selected=\"selected\">Withdrawal</option>", page.Html);
        Assert.Contains("<td>Withdrawal</td>", page.Html);
        Assert.DoesNotContain("<td>Deposit</td>", page.Html);
        Assert.Matches("<td>Withdrawal</td>[\\s\\S]*<td>Deposit</td>", (await member.Get("/Payment/History")).Html);
    }

    [Fact]
    public async Task ApprovedWithdrawalChargeGoesToThePoolAndRejectedReturnsTheAmount()
    {
        var admin = await Browser.AdminSignedIn();
        var (member, code) = await Browser.Member();
        await Adjust(admin, code, "1000");
        await member.Post("/Payment/Withdraw", null, "Amount=400");
        await member.Post("/Payment/Withdraw", null, "Amount=300");
        decimal Pool(string html) => decimal.Parse(Regex.Match(html, "<th>Royalty</th><td>([\\d,.]+)</td>").Groups[1].Value);
        var before = Pool((await admin.Get("/Admin/Dashboard")).Html);
        await Review(admin, "/Admin/Payment/Withdrawals", "/Admin/Payment/WithdrawalStatus", code, "Approved");
        await Review(admin, "/Admin/Payment/Withdrawals", "/Admin/Payment/WithdrawalStatus", code, "Rejected");
        Assert.Equal(before + 40, Pool((await admin.Get("/Admin/Dashboard")).Html));
        var wallet = (await member.Get("/Wallet")).Html;
        Assert.Contains("Available balance: 600.00", wallet);
        Assert.Contains("<td>WithdrawalReturn</td>", wallet);
        Assert.DoesNotContain(code, (await admin.Get("/Admin/Payment/Withdrawals")).Html);
    }

    [Fact]
    public async Task WalletAdjustmentChangesTheBalanceWithALedgerRow()
    {
        var admin = await Browser.AdminSignedIn();
        var (member, code) = await Browser.Member();
        await Adjust(admin, code.ToLowerInvariant(), "250", "Refund", "Late refund");
        var page = await Adjust(admin, code, "-50", "Correction", "Fix");
        Assert.Contains("Wallet adjustment recorded.", page.Html);
        Assert.Matches($"<td>{code}</td>\\s*<td>Test Member</td>\\s*<td>Member</td>\\s*<td>200.00</td>", page.Html);
        Assert.Contains("<td>Late refund</td>", (await member.Get("/Wallet")).Html);
        Assert.Equal(HttpStatusCode.InternalServerError, (await Adjust(admin, "ZZ000000", "10")).Status);
    }

    [Theory]
    [InlineData("0", "AdminCredit", "Reason")]
    [InlineData("10", "Bonus", "Reason")]
    [InlineData("10", "AdminCredit", " ")]
    public async Task WalletAdjustmentChecksItsInput(string amount, string entryType, string reason)
    {
        var admin = await Browser.AdminSignedIn();
        var code = await new Browser().Join();
        var page = await Adjust(admin, code, amount, entryType, reason);
        Assert.Contains("Enter member ID, non-zero amount, valid entry type and reason.", page.Html);
        Assert.Matches($"<td>{code}</td>\\s*<td>Test Member</td>\\s*<td>Member</td>\\s*<td>0.00</td>", page.Html);
    }
}
