/*
 * Checks sign-in and access. The administrator reaches all seven pages from the navigation and
 * signs out. A user without a role is sent to access denied for both a page and its API. Startup
 * fails with Identity's message when the configured administrator password breaks the password
 * rules.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Website.Tests;

[Collection("App")]
public class SignInTests(AppFixture app)
{
    [Fact]
    public async Task AdministratorReachesTheSevenPagesAndSignsOut()
    {
        var page = await app.SignIn(AppFixture.AdminEmail, AppFixture.AdminPassword);
        // The customer list is the home page, so it appears first after sign-in.
        await Expect(page).ToHaveTitleAsync("Customer List");
        foreach (var (link, title) in new[] {
            ("Customers", "Customer List"), ("Customer Contacts", "Customer Contact List"), ("Customer Groups", "Customer Group List"),
            ("Vendor Contacts", "Vendor Contact List"), ("Vendor Groups", "Vendor Group List"),
            ("Vendor Categories", "Vendor Category List"), ("Users", "User List") })
        {
            await page.ClickAsync($"nav a:text-is('{link}')");
            await Expect(page).ToHaveTitleAsync(title);
            await Expect(page.Locator(".tabulator").First).ToBeVisibleAsync();
        }
        await page.ClickAsync("nav button:text-is('Sign out')");
        await Expect(page.Locator("nav a:text-is('Sign in')")).ToBeVisibleAsync();
    }

    [Fact]
    public async Task UserWithoutTheRoleIsRefusedThePageAndItsApi()
    {
        await app.CreateUser("norole@example.com");
        var page = await app.SignIn("norole@example.com");
        await page.GotoAsync("/CustomerGroups/CustomerGroupList");
        await Expect(page).ToHaveURLAsync(new Regex("AccessDenied"));
        // With MaxRedirects set to 0 the redirect itself is returned, so its Location header shows
        // the API refusing the request the same way the pages do.
        var answer = await page.APIRequest.GetAsync("/api/customer-groups", new() { MaxRedirects = 0 });
        Assert.Contains("AccessDenied", answer.Headers["location"]);
    }

    [Fact]
    public void StartStopsWithIdentitysMessageWhenTheAdministratorPasswordBreaksItsRules()
    {
        var database = Path.Combine(Path.GetTempPath(), $"website-tests-{Guid.NewGuid():N}.db");
        // Uses a separate factory with its own file, since the shared fixture has already started
        // with a valid password.
        using var weak = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("ConnectionStrings:Default", $"Data Source={database}").UseSetting("Administrator:Password", "admin"));
        // Reading Server starts the host, so the startup exception is thrown here.
        var error = Assert.ThrowsAny<Exception>(() => weak.Server);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(database);
        Assert.Contains("Passwords must have at least one digit", error.Message);
    }
}
