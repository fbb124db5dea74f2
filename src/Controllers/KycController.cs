/*
 * Lets members list their own KYC documents and upload new ones, and both actions return Forbid
 * when the "UserCode" claim is missing. Submit checks the category and the file sizes, then
 * applies rules for each category, and on the first failure it redirects to Index with a TempData
 * message. Valid files are written under App_Data/Kyc/<user code> with random names, and a row
 * with their relative paths is inserted. Any exception raised while saving or inserting becomes
 * the TempData message.
 */
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Elnolia.Web.Data;
using System.Data;

namespace Elnolia.Web.Controllers;

[Authorize(Policy = "MemberOnly")]
public class KycController(ISqlConnectionFactory factory, IWebHostEnvironment env) : Controller
{
    private readonly ISqlConnectionFactory _factory = factory;
    private readonly IWebHostEnvironment _env = env;

	public async Task<IActionResult> Index()
    {
        var code = User.FindFirst("UserCode")?.Value;
        if (string.IsNullOrWhiteSpace(code)) return Forbid();
        using var db = _factory.CreateConnection();
        var rows = await db.QueryAsync("dbo.sp_Member_Kyc_List", new { userCode = code }, commandType: CommandType.StoredProcedure);
        return View(rows);
    }

    /// <summary>
    /// The 12,000,000-byte request cap leaves room for two files at the 5 MiB limit (2 × 5,242,880
    /// = 10,485,760 bytes) plus form fields.
    /// </summary>
    [HttpPost, ValidateAntiForgeryToken, RequestSizeLimit(12_000_000)]
    public async Task<IActionResult> Submit(string category, string documentType, IFormFile front, IFormFile? back)
    {
        var code = User.FindFirst("UserCode")?.Value;
        if (string.IsNullOrWhiteSpace(code)) return Forbid();
        var categories = new[] { "AddressProof", "Identity", "BankProof" };
        // Because && binds tighter than ||, the back-file size check applies only when a back file
        // was sent. A front file of 0 bytes or more than 5,242,880 bytes fails.
        if (!categories.Contains(category) || front == null || front.Length == 0 ||
            front.Length > 5 * 1024 * 1024 || back != null && back.Length > 5 * 1024 * 1024)
        { TempData["Info"] = "Upload valid documents (maximum 5 MB each)."; return RedirectToAction(nameof(Index)); }
        // Address proof needs both sides and must be one of the three listed document types.
        if (category == "AddressProof")
        {
            if (back == null || !new[] { "Aadhaar Card", "Driving Licence", "PAN Card" }.Contains(documentType))
            { TempData["Info"] = "Address proof requires a supported document and front/back files."; return RedirectToAction(nameof(Index)); }
        }
        if (category == "Identity")
        {
            // Identity proof accepts only a single-sided PAN Card, so any back file is rejected.
            if (back != null || documentType != "PAN Card")
            { TempData["Info"] = "Identity proof accepts PAN Card front only."; return RedirectToAction(nameof(Index)); }
        }
        if (category == "BankProof" && !new[] { "Cancelled Cheque", "Passbook Copy" }.Contains(documentType))
        { TempData["Info"] = "Select Cancelled Cheque or Passbook Copy."; return RedirectToAction(nameof(Index)); }
        string folder = Path.Combine(_env.ContentRootPath, "App_Data", "Kyc", code);
        Directory.CreateDirectory(folder);
        try
        {
            // Checks the extension before any bytes are written, and its exception is caught below
            // and shown to the user. It returns a path relative to the content root with forward
            // slashes, for example "App_Data/Kyc/ABC12345/<32 hex chars>.pdf".
            string safe(IFormFile f)
            {
                string ext = Path.GetExtension(f.FileName).ToLowerInvariant();
                string[] allowed = [".jpg", ".jpeg", ".png", ".pdf"];
                if (!allowed.Contains(ext)) throw new InvalidOperationException("Only JPG, PNG or PDF files are allowed.");
                string name = Guid.NewGuid().ToString("N") + ext;
                using var stream = System.IO.File.Create(Path.Combine(folder, name));
                f.CopyTo(stream);
                return (Path.Combine("App_Data", "Kyc", code, name)).Replace('\\', '/');
            }
            string frontPath = safe(front);
            string? backPath = back == null ? null : safe(back);
            using var db = _factory.CreateConnection();
            // The insert runs only after every file has been written, so the stored paths point at
            // files already on disk.
            await db.ExecuteAsync(@"INSERT dbo.MemberKycDocuments(UserCode,Category,DocumentType,FrontFilePath,BackFilePath)
                VALUES(@UserCode,@Category,@DocumentType,@FrontFilePath,@BackFilePath)",
                new { UserCode = code, Category = category, DocumentType = documentType, FrontFilePath = frontPath, BackFilePath = backPath });
            TempData["Success"] = "KYC documents submitted for review.";
        }
        catch (Exception ex) { TempData["Info"] = ex.Message; }
        return RedirectToAction(nameof(Index));
    }
}
