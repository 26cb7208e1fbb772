/*
 * Checks the customer and contact pages end to end in the browser. It covers adding, editing and
 * deleting with a group, category or owner, the number the server assigns, field validation
 * messages, the contact grid in a customer's Manage Contact modal, and the refusal to delete
 * records that others still use. Every test shares one database, so each seeds names of its own.
 */
using System.Text.RegularExpressions;
using Website.Data;

namespace Website.Tests;

[Collection("App")]
public class CustomerTests(AppFixture app)
{
    /// <summary>
    /// CustomerCategoryId 1 relies on the categories that startup seeds into the fresh database.
    /// </summary>
    static Customer NewCustomer(string name, int groupId) => new()
    {
        Name = name, CustomerGroupId = groupId, CustomerCategoryId = 1, Street = "1 Main St", City = "Springfield",
        State = "IL", ZipCode = "62701", Country = "US", PhoneNumber = "555-0100", EmailAddress = "info@example.com"
    };

    /// <summary>
    /// A double-click opens Tabulator's cell editor, Control+A selects the old text so typing
    /// replaces it, and Enter commits the value.
    /// </summary>
    static async Task EditCell(IPage page, ILocator row, string field, string value)
    {
        await row.Locator($"[tabulator-field={field}]").DblClickAsync();
        await page.Keyboard.PressAsync("Control+A");
        await page.Keyboard.TypeAsync(value);
        await page.Keyboard.PressAsync("Enter");
    }

    [Fact]
    public async Task CustomersAreAddedEditedAndDeletedWithGroupAndCategory()
    {
        // Seeded directly, since a user with only the Customers role has no page for groups.
        await app.Seed(new CustomerGroup { Name = "Key accounts" });
        await app.CreateUser("customers@example.com", "Customers");
        var page = await app.SignIn("customers@example.com");
        await page.AddEditDelete("Customer", async name =>
        {
            await page.Field("Name").FillAsync(name);
            await page.Field("Customer Group").SelectOptionAsync(new SelectOptionValue { Label = "Key accounts" });
            // Wholesale comes from startup's seed data.
            await page.Field("Customer Category").SelectOptionAsync(new SelectOptionValue { Label = "Wholesale" });
            foreach (var (label, value) in new[] { ("Street", "1 Main St"), ("City", "Springfield"), ("State", "IL"),
                ("Zip Code", "62701"), ("Country", "US"), ("Phone Number", "555-0100"), ("Email", "info@example.com") })
                await page.Field(label).FillAsync(value);
        });
        // The row's cells run together as Number, name, group and category, for example
        // CST0004Customer editedKey accountsWholesale.
        await Expect(page.Row("Customer edited")).ToContainTextAsync(new Regex(@"CST\d{4}Customer editedKey accountsWholesale"));
    }

    [Theory]
    [InlineData("CustomerContacts", "/CustomerContacts/CustomerContactList", "Customer", "Contacted customer", "CCT")]
    [InlineData("VendorContacts", "/VendorContacts/VendorContactList", "Vendor", "Acme Supplies", "VCT")]
    public async Task ContactsAreAddedEditedAndDeletedWithTheirCustomerOrVendor(string role, string url, string owner, string ownerName, string prefix)
    {
        var group = new CustomerGroup { Name = "Contacted group" };
        await app.Seed(group);
        // The group is saved first so its Id exists for the customer's foreign key.
        await app.Seed(NewCustomer("Contacted customer", group.Id));
        await app.CreateUser($"{role}@example.com", role);
        var page = await app.SignIn($"{role}@example.com");
        await page.GotoAsync(url);
        await page.AddEditDelete(role, async name =>
        {
            await page.Field("Name").FillAsync(name);
            // Contact modals label their fields by property name, unlike the customer modal.
            await page.Field("PhoneNumber").FillAsync("555-0101");
            await page.Field("EmailAddress").FillAsync("contact@example.com");
            await page.Field("JobTitle").FillAsync("Buyer");
            await page.Field(owner).SelectOptionAsync(new SelectOptionValue { Label = ownerName });
        });
        // The role doubles as the name prefix, so a vendor row reads, for example,
        // VCT0002VendorContacts editedBuyerAcme Supplies.
        await Expect(page.Row($"{role} edited")).ToContainTextAsync(new Regex($@"{prefix}\d{{4}}{role} editedBuyer{ownerName}"));
    }

    [Fact]
    public async Task MalformedEmailAddressShowsItsMessage()
    {
        // The administrator holds every role, so one sign-in reaches any page.
        var page = await app.SignIn(AppFixture.AdminEmail, AppFixture.AdminPassword);
        await page.GotoAsync("/CustomerContacts/CustomerContactList");
        await page.Click("Add");
        await page.Field("EmailAddress").FillAsync("not-an-email");
        await page.ClickAsync("#MainSaveButton");
        await Expect(page.Error("EmailAddress")).ToHaveTextAsync("The EmailAddress field is not a valid e-mail address.");
        // The Customer field's label carries the CustomerId message, and it shows alongside the
        // email error.
        await Expect(page.Error("Customer")).ToHaveTextAsync("The CustomerId field is required.");
    }

    [Fact]
    public async Task ManageContactAddsEditsAndDeletesTheCustomersContacts()
    {
        var group = new CustomerGroup { Name = "Managed group" };
        await app.Seed(group);
        await app.Seed(NewCustomer("Managed customer", group.Id));
        await app.CreateUser("manager@example.com", "Customers");
        var page = await app.SignIn("manager@example.com");
        const string modal = "#ManageContactModal";
        // The customer list is the home page after sign-in, so the row is already on screen.
        await page.Select("Managed customer");
        await page.Click("Manage Contact");
        await Expect(page.Locator($"{modal} .modal-title")).ToHaveTextAsync("Managed customer");
        foreach (var name in new[] { "Managed one", "Managed two" })
        {
            await page.Click("Add", modal);
            var row = page.Locator($"{modal} .tabulator-row").First;
            await EditCell(page, row, "name", name);
            // Only the name is filled in, so saving brings up a dialog whose message includes the
            // JobTitle error.
            Assert.Contains("The JobTitle field is required.", await page.NextDialog(() => page.Click("Save", modal)));
            await EditCell(page, row, "phoneNumber", "555-0102");
            await EditCell(page, row, "emailAddress", "managed@example.com");
            await EditCell(page, row, "jobTitle", "Owner");
            await page.Click("Save", modal);
            // The saved row shows the server's CCT number before its name.
            await Expect(row).ToContainTextAsync(new Regex($@"CCT\d{{4}}{name}"));
        }
        await EditCell(page, page.Row("Managed one", modal), "name", "Managed edited");
        await page.Click("Save", modal);
        await page.Select("Managed two", modal);
        await page.Click("Delete", modal);
        await Expect(page.Row("Managed two", modal)).ToHaveCountAsync(0);

        // A second sign-in, in a separate context, reads the stored result from the full contact
        // list.
        var admin = await app.SignIn(AppFixture.AdminEmail, AppFixture.AdminPassword);
        await admin.GotoAsync("/CustomerContacts/CustomerContactList");
        await Expect(admin.Row("Managed edited")).ToContainTextAsync("Managed customer");
        // Of the two contacts named with Managed, only the edited one remains.
        await Expect(admin.Row("Managed")).ToHaveCountAsync(1);
    }

    [Fact]
    public async Task EditKeepsTheNumberThatTheServerMade()
    {
        var page = await app.SignIn(AppFixture.AdminEmail, AppFixture.AdminPassword);
        var contact = new Dictionary<string, object?>
        {
            ["name"] = "Numbered contact", ["phoneNumber"] = "1", ["emailAddress"] = "numbered@example.com",
            ["jobTitle"] = "Clerk", ["vendorId"] = 1, ["number"] = "MINE"
        };
        // Posting to the API with the signed-in page's cookies shows that a Number sent by the
        // client is replaced by the server's own.
        var added = (await (await page.APIRequest.PostAsync("/api/vendor-contacts", new() { DataObject = contact })).JsonAsync())!.Value;
        var number = added.GetProperty("number").GetString()!;
        Assert.Matches(@"^VCT\d{4}$", number);
        contact["number"] = "CHANGED";
        // The edit sends a different Number, which Edit leaves unsaved.
        await page.APIRequest.PutAsync($"/api/vendor-contacts/{added.GetProperty("id")}", new() { DataObject = contact });
        var contacts = await (await page.APIRequest.GetAsync("/api/vendor-contacts")).TextAsync();
        Assert.Contains(number, contacts);
        Assert.DoesNotContain("CHANGED", contacts);
    }

    [Fact]
    public async Task GroupInUseAndCustomerWithContactsAreNotDeleted()
    {
        var group = new CustomerGroup { Name = "Group in use" };
        await app.Seed(group);
        var customer = NewCustomer("Customer with contacts", group.Id);
        await app.Seed(customer);
        await app.Seed(new CustomerContact { Name = "Kept contact", PhoneNumber = "1", EmailAddress = "kept@example.com", JobTitle = "Clerk", CustomerId = customer.Id });
        var page = await app.SignIn(AppFixture.AdminEmail, AppFixture.AdminPassword);
        foreach (var (url, name) in new[] { ("/CustomerGroups/CustomerGroupList", "Group in use"), ("/Customers/CustomerList", "Customer with contacts") })
        {
            await page.GotoAsync(url);
            await page.Select(name);
            await page.Click("Delete");
            // The modal's save confirms the delete, the database refuses it, and the page shows
            // the server's message in a dialog.
            Assert.Equal("This record is used by another record and can't be deleted.", await page.NextDialog(() => page.ClickAsync("#MainSaveButton")));
            // Reloading reads the list again from the server, so a visible row proves the record
            // is still stored.
            await page.ReloadAsync();
            await Expect(page.Row(name)).ToBeVisibleAsync();
        }
    }
}
