/*
 * Runs the add, edit and delete walk-through on the three plain record pages as a user who holds
 * only that page's role. It also checks that a record without a name is refused, with its message
 * under Name, and never stored.
 */
namespace Website.Tests;

[Collection("App")]
public class RecordPageTests(AppFixture app)
{
    [Theory]
    [InlineData("CustomerGroups", "/CustomerGroups/CustomerGroupList")]
    [InlineData("VendorGroups", "/VendorGroups/VendorGroupList")]
    [InlineData("VendorCategories", "/VendorCategories/VendorCategoryList")]
    public async Task UserWithThePageRoleAddsEditsAndDeletes(string role, string url)
    {
        await app.CreateUser($"{role}@example.com", role);
        var page = await app.SignIn($"{role}@example.com");
        await page.GotoAsync(url);
        await page.AddEditDelete(role, async name =>
        {
            await page.Field("Name").FillAsync(name);
            // The description stays the same through the edit, so the row check confirms that only
            // the name changed.
            await page.Field("Description").FillAsync("Kept as it is");
        });
    }

    [Fact]
    public async Task EmptyNameIsNotSavedAndItsMessageShowsUnderName()
    {
        var page = await app.SignIn(AppFixture.AdminEmail, AppFixture.AdminPassword);
        await page.GotoAsync("/VendorGroups/VendorGroupList");
        await page.Click("Add");
        await page.Field("Description").FillAsync("Group without a name");
        await page.ClickAsync("#MainSaveButton");
        await Expect(page.Error("Name")).ToHaveTextAsync("The Name field is required.");
        await Expect(page.Locator("#MainModal")).ToBeVisibleAsync();
        // Reading the API confirms that nothing was stored.
        Assert.DoesNotContain("Group without a name", await (await page.APIRequest.GetAsync("/api/vendor-groups")).TextAsync());
    }
}
