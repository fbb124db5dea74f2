/*
 * Hosts the web app in process against a local database. It gives tests browser-like clients that
 * keep cookies, fetch each form to lift its antiforgery token, and post fields as url-encoded or
 * multipart data. One Site instance serves every test, and parallel runs are switched off. Without
 * that, one test could change the shared pool between another test's before and after reads.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elnolia.Web.Tests;

/// <summary>
/// The real site on the MariaDB stand-in that stubs/mariadb.sh starts.
/// </summary>
public sealed class Site : WebApplicationFactory<Program>
{
    /// <summary>
    /// A single factory, so the app starts once for all test classes.
    /// </summary>
    public static readonly Site Shared = new();
    public const string Admin = "EL000001", AdminPassword = "Admin@2026", Password = "Secret123";

    /// <summary>
    /// Points the app's connection string at the database on local port 3307.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting(
        "ConnectionStrings:MariaDb", "Server=127.0.0.1;Port=3307;Database=dbo;User ID=elnolia;Password=elnolia");
}

public record Page(HttpStatusCode Status, string Url, string Html);

/// <summary>
/// A browser with its own cookies that fills in the site's forms.
/// </summary>
public sealed class Browser
{
    /// <summary>
    /// The factory's client keeps cookies and follows redirects, so each Browser is its own
    /// signed-in session.
    /// </summary>
    private readonly HttpClient _client = Site.Shared.CreateClient();

    public async Task<Page> Get(string url) => await Read(await _client.GetAsync(url));

    /// <summary>
    /// Posts to action (default: the page itself) with the page's antiforgery token; a field named
    /// "@Name=file.ext" is sent as a file, and then the form is multipart.
    /// </summary>
    public async Task<Page> Post(string page, string? action, params string[] fields)
    {
        // The token is empty when the page has no token field.
        var token = Regex.Match((await Get(page)).Html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        // Splitting only at the first '=' lets values contain '='. The token goes last.
        var pairs = fields.Append("__RequestVerificationToken=" + token).Select(f => f.Split('=', 2));
        HttpContent content = new FormUrlEncodedContent(pairs.Where(p => p[0][0] != '@').Select(p => KeyValuePair.Create(p[0], p[1])));
        // Once any file field is present, the url-encoded content is dropped and every field,
        // token included, goes multipart. Each file is three fixed bytes, named by the field's
        // value.
        if (pairs.Any(p => p[0][0] == '@'))
        {
            var form = new MultipartFormDataContent();
            foreach (var p in pairs)
                if (p[0][0] == '@') form.Add(new ByteArrayContent([1, 2, 3]), p[0][1..], p[1]);
                else form.Add(new StringContent(p[1]), p[0]);
            content = form;
        }
        return await Read(await _client.PostAsync(action ?? page, content));
    }

    public Task<Page> JoinPage(string sponsor = Site.Admin, string name = "Test Member")
        => Post("/Account/Join", null, "SponsorId=" + sponsor, "FullName=" + name, "Email=m@example.com",
            "Mobile=9876543210", "Password=" + Site.Password, "ConfirmPassword=" + Site.Password);

    /// <summary>
    /// Returns the eight-character ID from the join confirmation, or an empty string when it is
    /// absent.
    /// </summary>
    public async Task<string> Join(string sponsor = Site.Admin, string name = "Test Member")
        => Regex.Match((await JoinPage(sponsor, name)).Html, "Your Elnolia ID is (\\w{8})").Groups[1].Value;

    public Task<Page> Login(string code, string password = Site.Password, string form = "/Account/Login")
        => Post(form, null, "UserCode=" + code, "Password=" + password);

    public Task<Page> AdminLogin(string password = Site.AdminPassword) => Login(Site.Admin, password, "/Account/AdminLogin");

    /// <summary>
    /// A new member, joined under sponsor and signed in.
    /// </summary>
    public static async Task<(Browser Browser, string Code)> Member(string sponsor = Site.Admin)
    {
        var browser = new Browser();
        var code = await browser.Join(sponsor);
        await browser.Login(code);
        return (browser, code);
    }

    public static async Task<Browser> AdminSignedIn()
    {
        var browser = new Browser();
        await browser.AdminLogin();
        return browser;
    }

    private static async Task<Page> Read(HttpResponseMessage response)
        => new(response.StatusCode, response.RequestMessage!.RequestUri!.PathAndQuery, WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
}
