/*
 * Runs the site once for the whole test collection on a real Kestrel port against a throwaway
 * SQLite file, and drives it through Playwright from a headless Chromium. Tests use it to create
 * users with chosen roles, seed records directly into the database, and open browser pages that
 * are already signed in. The list-page extensions find modal fields by label, grid rows by text
 * and buttons by caption. Teardown closes the browser, stops the server and clears SQLite's
 * connection pools so the file can then be deleted.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Website.Data;

namespace Website.Tests;

// The program on Kestrel with a fresh SQLite file, and Debian's Chromium, started once for all tests.
public class AppFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    /// <summary>
    /// The fixture doesn't configure the administrator, so these two values must match the site's
    /// own configuration.
    /// </summary>
    public const string AdminEmail = "admin@example.com";
    public const string AdminPassword = "Admin123!";
    /// <summary>
    /// The password given to users made by CreateUser, and SignIn's default.
    /// </summary>
    public const string Password = "Passw0rd!";

    /// <summary>
    /// A new file name per run keeps runs apart. Tests within a run share this file, so each test
    /// seeds names of its own.
    /// </summary>
    readonly string database = Path.Combine(Path.GetTempPath(), $"website-tests-{Guid.NewGuid():N}.db");
    IPlaywright playwright = null!;
    IBrowser browser = null!;
    string address = "";

    /// <summary>
    /// Port 0 lets the system pick a free port, giving the browser a real address to reach.
    /// </summary>
    public AppFixture() => UseKestrel(0);

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={database}");

    public async Task InitializeAsync()
    {
        // The server starts first, so the client's base address is Kestrel's actual port.
        StartServer();
        address = CreateClient().BaseAddress!.ToString();
        playwright = await Playwright.CreateAsync();
        browser = await playwright.Chromium.LaunchAsync(new()
        {
            ExecutablePath = "/usr/bin/chromium",
            Args = ["--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run",
                "--disable-background-networking", "--disable-component-update", "--disable-sync"]
        });
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        await browser.CloseAsync();
        playwright.Dispose();
        await DisposeAsync();
        // Pooled connections keep the file open; clearing them lets the delete go through.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(database);
    }

    // Signs in through the Login page, in a browser context of its own; every dialog on the page is accepted.
    public async Task<IPage> SignIn(string email, string password = Password)
    {
        var page = await browser.NewPageAsync(new() { BaseURL = address });
        // Accepting lets confirm prompts go ahead. NextDialog adds its own handler beside this one
        // to read the message.
        page.Dialog += async (_, dialog) => await dialog.AcceptAsync();
        await page.GotoAsync("/Identity/Account/Login");
        await page.FillAsync("#Input_Email", email);
        await page.FillAsync("#Input_Password", password);
        await page.ClickAsync("#login-submit");
        await page.WaitForLoadStateAsync();
        return page;
    }

    public async Task CreateUser(string email, params string[] roles)
    {
        using var scope = Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        var user = new ApplicationUser { UserName = email, Email = email, FirstName = "Test", LastName = "User" };
        await users.CreateAsync(user, Password);
        await users.AddToRolesAsync(user, roles);
    }

    public async Task Seed(params object[] records)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // Saving fills in the seeded records' Ids, which tests use afterwards, such as group.Id
        // for a customer.
        db.AddRange(records);
        await db.SaveChangesAsync();
    }
}

/// <summary>
/// Every class in the App collection shares one fixture instance, and xUnit doesn't run them in
/// parallel.
/// </summary>
[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture>;

// What a user does on a list page: the toolbar above the first grid, the modal's fields by their labels, and the grid's rows.
public static class ListPage
{
    /// <summary>
    /// Finds the input, textarea or select in the div whose direct child label reads exactly the
    /// given text, so "Zip Code" won't match "Zip Code 2".
    /// </summary>
    public static ILocator Field(this IPage page, string label, string modal = "#MainModal") =>
        page.Locator($"{modal} div:has(> label:text-is('{label}')) :is(input, textarea, select)");

    /// <summary>
    /// A field's validation message is a red label placed in the same div as its caption label.
    /// </summary>
    public static ILocator Error(this IPage page, string label, string modal = "#MainModal") =>
        page.Locator($"{modal} div:has(> label:text-is('{label}')) > label.text-danger");

    /// <summary>
    /// First keeps the click unambiguous when several buttons share a caption.
    /// </summary>
    public static Task Click(this IPage page, string button, string scope = ".grid-container") =>
        page.Locator($"{scope} button:text-is('{button}')").First.ClickAsync();

    /// <summary>
    /// Matches every row containing the text, so "Managed" finds both "Managed one" and "Managed
    /// edited".
    /// </summary>
    public static ILocator Row(this IPage page, string text, string scope = ".grid-container") =>
        page.Locator($"{scope} .tabulator-row", new() { HasText = text });

    // Selects the row by a click on its first cell.
    public static Task Select(this IPage page, string text, string scope = ".grid-container") =>
        page.Row(text, scope).Locator(".tabulator-cell").First.ClickAsync();

    // Answers the message of the dialog that action brings up.
    public static async Task<string> NextDialog(this IPage page, Func<Task> action)
    {
        // TrySetResult keeps the first message if another dialog arrives before the handler is
        // removed.
        var message = new TaskCompletionSource<string>();
        void Read(object? sender, IDialog dialog) => message.TrySetResult(dialog.Message);
        page.Dialog += Read;
        await action();
        // Throws a timeout if no dialog appears within ten seconds.
        var text = await message.Task.WaitAsync(TimeSpan.FromSeconds(10));
        page.Dialog -= Read;
        return text;
    }

    public static async Task Submit(this IPage page)
    {
        await page.ClickAsync("#MainSaveButton");
        // A hidden modal means the save went through; a validation failure keeps it open, and this
        // wait then times out.
        await Expect(page.Locator("#MainModal")).ToBeHiddenAsync();
    }

    // Adds two records (fill types each one's fields), edits the first one's name, which changes nothing else in its row,
    // and deletes the second, reading the grid after each.
    public static async Task AddEditDelete(this IPage page, string name, Func<string, Task> fill)
    {
        foreach (var added in new[] { $"{name} one", $"{name} two" })
        {
            await page.Click("Add");
            await fill(added);
            await page.Submit();
            await Expect(page.Row(added)).ToBeVisibleAsync();
        }
        // Keeps the row's text so the edit can be checked to change the name alone.
        var before = await page.Row($"{name} one").TextContentAsync() ?? "";
        await page.Select($"{name} one");
        await page.Click("Edit");
        await Expect(page.Field("Name")).ToHaveValueAsync($"{name} one");
        await page.Field("Name").FillAsync($"{name} edited");
        await page.Submit();
        // For example, "CST0001Customer oneKey accounts…" must become "CST0001Customer editedKey
        // accounts…", with the Number and every other cell unchanged.
        await Expect(page.Row($"{name} edited")).ToHaveTextAsync(before.Replace($"{name} one", $"{name} edited"));
        await page.Select($"{name} two");
        await page.Click("Delete");
        // Delete opens the main modal, and its save button confirms the removal.
        await page.Submit();
        await Expect(page.Row($"{name} two")).ToHaveCountAsync(0);
        await Expect(page.Row($"{name} edited")).ToBeVisibleAsync();
    }
}
