/*
 * Drives the payment flows end to end through member and admin browsers. Members post deposit and
 * withdrawal requests, and admins find a pending row by member code and approve or reject it. Each
 * test then reads the wallet, history, dashboard or admin pages to check balances and ledger rows.
 * The private helpers wrap the admin form posts, so tests pass only the fields that vary. Tests
 * that check balances sign up fresh members, so their counts and totals concern that member alone.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Elnolia.Web.Tests;

public class PaymentTests
{
    /// <summary>
    /// Fetches the wallet page for its antiforgery token and posts the adjustment form. The
    /// defaults make a plain opening credit, so callers usually pass only a code and an amount.
    /// </summary>
    private static Task<Page> Adjust(Browser admin, string code, string amount, string entryType = "AdminCredit", string reason = "Opening credit")
        => admin.Post("/Admin/Payment/Wallet", "/Admin/Payment/WalletAdjust", "userCode=" + code, "amount=" + amount, "entryType=" + entryType, "reason=" + reason);

    /// <summary>
    /// Reads the admin list for kind, where Deposit gives /Admin/Payment/Deposits. It returns the
    /// id cell that sits just before the member's code cell. With several rows for one code the
    /// first is taken, and with none the result is an empty string.
    /// </summary>
    private static async Task<string> PendingId(Browser admin, string kind, string code)
        => Regex.Match((await admin.Get($"/Admin/Payment/{kind}s")).Html, $"<td>(\\d+)</td>\\s*<td>{code}</td>").Groups[1].Value;

    private static Task<Page> Review(Browser admin, string kind, string id, string status)
        => admin.Post($"/Admin/Payment/{kind}s", $"/Admin/Payment/{kind}Status", "id=" + id, "status=" + status, "note=Checked");

    /// <summary>
    /// The screenshot field makes the post multipart, so each deposit sent here carries a file
    /// named pay.png.
    /// </summary>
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
        // This post has three faults at once, so all three messages must come back on the same
        // page.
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
        var id = await PendingId(admin, "Deposit", code);
        await Review(admin, "Deposit", id, "Approved");
        // Approving the same id a second time must not credit again, so the balance stays at
        // 1,000.00 with a single Deposit row.
        await Review(admin, "Deposit", id, "Approved");
        await Deposit(member, "300");
        await Review(admin, "Deposit", await PendingId(admin, "Deposit", code), "Rejected");
        var wallet = (await member.Get("/Wallet")).Html;
        Assert.Contains("Available balance: 1,000.00", wallet);
        Assert.Single(Regex.Matches(wallet, "<td>Deposit</td>"));
        Assert.Contains("<td>Rejected</td>", (await member.Get("/Payment/History")).Html);
        // The dashboard's row for the current UTC month must total 1,000.00, so the rejected 300
        // is not counted.
        Assert.Matches(DateTime.UtcNow.ToString("MMM yyyy") + "</td><td>1,000.00</td>", (await member.Get("/Dashboard")).Html);
    }

    [Fact]
    public async Task ReviewRefusesAStatusOtherThanApprovedOrRejected()
    {
        var admin = await Browser.AdminSignedIn();
        // A fixed id is used here; each status is outside Approved and Rejected and must get 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Review(admin, "Deposit", "1", "Pending")).Status);
        Assert.Equal(HttpStatusCode.BadRequest, (await Review(admin, "Withdrawal", "1", "Paid")).Status);
    }

    [Fact]
    public async Task WithdrawalTakesTheAmountAtOnceButNotAboveTheBalance()
    {
        var (member, code) = await Browser.Member();
        await Adjust(await Browser.AdminSignedIn(), code, "500");
        // A request 0.01 over the 500 balance must be refused.
        var refused = await member.Post("/Payment/Withdraw", null, "Amount=500.01", "Remarks=Too much");
        Assert.Contains("Unable to submit withdrawal. Check available wallet balance", refused.Html);
        var page = await member.Post("/Payment/Withdraw", null, "Amount=200", "Remarks=Rent");
        Assert.Equal("/Payment/History", page.Url);
        // The row shows 200.00 requested and 180.00 beside it, 20 less. The wallet below loses the
        // full 200 at once.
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
        // Without a filter both types appear, with the later withdrawal listed before the deposit.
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
        // Parses the pool figure from the admin dashboard; decimal.Parse accepts the thousands
        // separators the page prints.
        decimal Pool(string html) => decimal.Parse(Regex.Match(html, "<th>Royalty</th><td>([\\d,.]+)</td>").Groups[1].Value);
        var before = Pool((await admin.Get("/Admin/Dashboard")).Html);
        // The first pending row is approved and the second rejected. A pool rise of 40 fits
        // approving the 400 request with the same tenth charged on 200 above. Then 1000 − 400 −
        // 300 + 300 returned gives the 600 balance.
        await Review(admin, "Withdrawal", await PendingId(admin, "Withdrawal", code), "Approved");
        await Review(admin, "Withdrawal", await PendingId(admin, "Withdrawal", code), "Rejected");
        Assert.Equal(before + 40, Pool((await admin.Get("/Admin/Dashboard")).Html));
        var wallet = (await member.Get("/Wallet")).Html;
        Assert.Contains("Available balance: 600.00", wallet);
        Assert.Contains("<td>WithdrawalReturn</td>", wallet);
        // Once both withdrawals are reviewed, the member's code no longer appears in the admin
        // withdrawal list.
        Assert.DoesNotContain(code, (await admin.Get("/Admin/Payment/Withdrawals")).Html);
    }

    [Fact]
    public async Task WalletAdjustmentChangesTheBalanceWithALedgerRow()
    {
        var admin = await Browser.AdminSignedIn();
        var (member, code) = await Browser.Member();
        // The code is sent in lower case, so the lookup must ignore case. 250 − 50 leaves the
        // 200.00 shown in the member's row.
        await Adjust(admin, code.ToLowerInvariant(), "250", "Refund", "Late refund");
        var page = await Adjust(admin, code, "-50", "Correction", "Fix");
        Assert.Contains("Wallet adjustment recorded.", page.Html);
        Assert.Matches($"<td>{code}</td>\\s*<td>Test Member</td>\\s*<td>Member</td>\\s*<td>200.00</td>", page.Html);
        Assert.Contains("<td>Late refund</td>", (await member.Get("/Wallet")).Html);
        // An unknown member code ends in a 500 response, not a form message.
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
        // The refused adjustment must leave the new member at 0.00.
        Assert.Matches($"<td>{code}</td>\\s*<td>Test Member</td>\\s*<td>Member</td>\\s*<td>0.00</td>", page.Html);
    }
}
