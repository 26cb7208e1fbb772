/*
 * Browser tests drive the admin user pages end to end through the shared app fixture. Each test
 * signs in as the administrator, opens the user list, optionally selects a row, and adds a user,
 * changes a password or role, or blocks a user. It then signs in as that user to check the change
 * took effect. Tests that change an existing user first create it through the fixture under their
 * own email address. Playwright expectations retry until the page reaches the stated state.
 */
using System.Text.RegularExpressions;

namespace Website.Tests;

[Collection("App")]
public class UserTests(AppFixture app)
{
    /// <summary>
    /// An empty selectedEmail leaves every row unselected; any other value is passed to Select once
    /// the list page has been opened.
    /// </summary>
    async Task<IPage> OpenUsers(string selectedEmail = "")
    {
        var page = await app.SignIn(AppFixture.AdminEmail, AppFixture.AdminPassword);
        await page.GotoAsync("/Users/UserList");
        if (selectedEmail != "") await page.Select(selectedEmail);
        return page;
    }

    /// <summary>
    /// Only the names are fixed, so a test can pass a confirmation that differs from the password.
    /// </summary>
    static async Task FillUser(IPage page, string email, string password, string confirmation)
    {
        await page.Field("First Name").FillAsync("Ada");
        await page.Field("Last Name").FillAsync("Lovelace");
        await page.Field("Email").FillAsync(email);
        await page.Field("Password").FillAsync(password);
        await page.Field("Confirm Password").FillAsync(confirmation);
    }

    [Fact]
    public async Task AddedUserSignsInWithTheirPassword()
    {
        var page = await OpenUsers();
        await page.Click("Add");
        await FillUser(page, "ada@example.com", "Ada12345!", "Ada12345!");
        await page.Submit();
        await Expect(page.Row("ada@example.com")).ToContainTextAsync("Ada");
        var ada = await app.SignIn("ada@example.com", "Ada12345!");
        await Expect(ada.Locator("nav")).ToContainTextAsync("ada@example.com");
    }

    [Fact]
    public async Task WeakPasswordAndUnmatchedConfirmationShowTheirMessages()
    {
        var page = await OpenUsers();
        await page.Click("Add");
        await FillUser(page, "weak@example.com", "weak", "other");
        // This saves by the button id, and the same form is then corrected and saved again below.
        await page.ClickAsync("#MainSaveButton");
        await Expect(page.Error("Confirm Password")).ToHaveTextAsync("'ConfirmPassword' and 'Password' do not match.");
        // With the confirmation now matching, the second save leaves only the length rule failing,
        // so the confirmation message must be empty.
        await page.Field("Confirm Password").FillAsync("weak");
        await page.ClickAsync("#MainSaveButton");
        await Expect(page.Error("Password")).ToContainTextAsync("Passwords must be at least 6 characters.");
        await Expect(page.Error("Confirm Password")).ToBeEmptyAsync();
    }

    [Fact]
    public async Task ChangedPasswordIsTheOneTheUserSignsInWith()
    {
        await app.CreateUser("changed@example.com");
        var page = await OpenUsers("changed@example.com");
        await page.Click("Change Password");
        await page.Field("New Password", "#ChangePasswordModal").FillAsync("Changed123!");
        await page.ClickAsync("#ChangePasswordSaveButton");
        // Waiting for the modal to close makes the save finish before the user signs in with the
        // new password.
        await Expect(page.Locator("#ChangePasswordModal")).ToBeHiddenAsync();
        var user = await app.SignIn("changed@example.com", "Changed123!");
        await Expect(user.Locator("nav")).ToContainTextAsync("changed@example.com");
    }

    [Fact]
    public async Task TickedRoleOpensItsPageAndUntickedRoleClosesIt()
    {
        await app.CreateUser("roles@example.com");
        var page = await OpenUsers("roles@example.com");
        await page.Click("Change Role");
        // The tick cell sits in the VendorGroups row inside the role modal, and its aria-checked
        // attribute reports whether the role is granted.
        var tick = page.Row("VendorGroups", "#ChangeRoleModal").Locator("[tabulator-field=selected]");
        await tick.ClickAsync();
        await Expect(tick).ToHaveAttributeAsync("aria-checked", "true");
        // This signs in with only the email, like the other users made by CreateUser.
        var user = await app.SignIn("roles@example.com");
        await user.GotoAsync("/VendorGroups/VendorGroupList");
        await Expect(user).ToHaveTitleAsync("Vendor Group List");
        // A page whose role was not ticked still redirects to AccessDenied, so the tick grants
        // only its own page.
        await user.GotoAsync("/VendorCategories/VendorCategoryList");
        await Expect(user).ToHaveURLAsync(new Regex("AccessDenied"));

        // The admin page is still open, so clicking the same tick clears the role, and the user
        // signs in afresh to pick up the change.
        await tick.ClickAsync();
        await Expect(tick).ToHaveAttributeAsync("aria-checked", "false");
        user = await app.SignIn("roles@example.com");
        await user.GotoAsync("/VendorGroups/VendorGroupList");
        await Expect(user).ToHaveURLAsync(new Regex("AccessDenied"));
    }

    [Fact]
    public async Task BlockedUserCannotSignIn()
    {
        await app.CreateUser("blocked@example.com");
        var page = await OpenUsers("blocked@example.com");
        await page.Click("Edit");
        // Editing an existing user hides the password card, so only the blocked flag changes here.
        await Expect(page.Locator("#PasswordCard")).ToBeHiddenAsync();
        await page.CheckAsync("#IsBlocked");
        await page.Submit();
        await Expect(page.Row("blocked@example.com").Locator("[tabulator-field=isBlocked]")).ToHaveAttributeAsync("aria-checked", "true");
        var user = await app.SignIn("blocked@example.com");
        // A blocked user's sign-in ends on the Lockout page instead of a signed-in page.
        await Expect(user).ToHaveURLAsync(new Regex("Lockout"));
    }
}
