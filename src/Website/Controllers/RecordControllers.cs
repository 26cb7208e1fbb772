/*
 * Binds each record kind to its route and required page role through the shared list, add, edit
 * and delete controller, and serves the id-and-name lists that fill the pages' dropdowns.
 * Customers and both contact kinds set a number prefix, so the server stamps their Number after
 * the first save. Customer contacts can be narrowed to one customer by a query parameter. Each
 * lookup endpoint is open to the roles whose pages use it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Website.Data;

namespace Website.Controllers;

[Route("api/customer-groups"), Authorize(Roles = "CustomerGroups")]
public class CustomerGroupsController(AppDbContext db) : CrudController<CustomerGroup>(db);

[Route("api/vendor-groups"), Authorize(Roles = "VendorGroups")]
public class VendorGroupsController(AppDbContext db) : CrudController<VendorGroup>(db);

[Route("api/vendor-categories"), Authorize(Roles = "VendorCategories")]
public class VendorCategoriesController(AppDbContext db) : CrudController<VendorCategory>(db);

[Route("api/customers"), Authorize(Roles = "Customers")]
public class CustomersController(AppDbContext db) : CrudController<Customer>(db)
{
    /// <summary>
    /// With this prefix a customer saved with Id 7 gets Number CST0007; the D4 format pads to four
    /// digits, so Id 12345 gives CST12345.
    /// </summary>
    protected override string NumberPrefix => "CST";
}

// The Customers page manages a customer's contacts through this API too.
[Route("api/customer-contacts"), Authorize(Roles = "CustomerContacts,Customers")]
public class CustomerContactsController(AppDbContext db) : CrudController<CustomerContact>(db)
{
    protected override string NumberPrefix => "CCT";

    /// <summary>
    /// A request with ?customerId=5 lists only that customer's contacts; a missing or non-numeric
    /// value lists them all. Only List reads this query, so add, edit and delete are not narrowed.
    /// </summary>
    protected override IQueryable<CustomerContact> Query() =>
        int.TryParse(Request.Query["customerId"], out var customerId) ? base.Query().Where(c => c.CustomerId == customerId) : base.Query();
}

[Route("api/vendor-contacts"), Authorize(Roles = "VendorContacts")]
public class VendorContactsController(AppDbContext db) : CrudController<VendorContact>(db)
{
    protected override string NumberPrefix => "VCT";
}

// The lists behind the pages' dropdowns, open to each page's own role.
[ApiController, Route("api/lookups")]
public class LookupsController(AppDbContext db) : ControllerBase
{
    [HttpGet("customer-groups"), Authorize(Roles = "Customers")]
    public Task<object> CustomerGroups() => Items(db.CustomerGroups);

    [HttpGet("customer-categories"), Authorize(Roles = "Customers")]
    public Task<object> CustomerCategories() => Items(db.CustomerCategories);

    [HttpGet("customers"), Authorize(Roles = "CustomerContacts,Customers")]
    public Task<object> Customers() => Items(db.Customers);

    [HttpGet("vendors"), Authorize(Roles = "VendorContacts")]
    public Task<object> Vendors() => Items(db.Vendors);

    /// <summary>
    /// Sorted by name and cut down to Id and Name, which is all a dropdown option needs.
    /// </summary>
    static async Task<object> Items<T>(IQueryable<T> records) where T : Entity =>
        await records.OrderBy(e => e.Name).Select(e => new { e.Id, e.Name }).ToListAsync();
}
