/*
 * Starts the site with SQLite behind the shared context, Identity with roles, Razor Pages rooted
 * in the FrontEnd folder with the customer list as home page, and the API controllers. Before
 * serving, it creates the database if it is absent, creates the seven page roles, and creates an
 * administrator from configuration who holds all of them. It then seeds customer categories and
 * vendors once. If the administrator can't be created, startup stops with Identity's messages.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Website.Data;

var builder = WebApplication.CreateBuilder(args);
// Serves the pages' colocated scripts from a build in any environment, as Development does.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddDbContext<AppDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddDefaultIdentity<ApplicationUser>()
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<AppDbContext>();
builder.Services.AddRazorPages(options =>
{
    options.RootDirectory = "/FrontEnd/Pages";
    options.Conventions.AddPageRoute("/Customers/CustomerList", "");
});
builder.Services.AddControllers();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
    // Builds the schema only when the database is absent; it applies no migrations.
    db.Database.EnsureCreated();
    var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
    foreach (var role in AppDbContext.PageRoles)
        if (!await roles.RoleExistsAsync(role)) await roles.CreateAsync(new IdentityRole(role));

    var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
    var email = app.Configuration["Administrator:Email"]!;
    // The administrator is created only on a start that doesn't find that email, so a later change
    // to the configured password is not applied.
    if (await users.FindByEmailAsync(email) == null)
    {
        var admin = new ApplicationUser { UserName = email, Email = email, EmailConfirmed = true, FirstName = "Site", LastName = "Administrator" };
        var created = await users.CreateAsync(admin, app.Configuration["Administrator:Password"]!);
        if (!created.Succeeded) throw new InvalidOperationException(string.Join(" ", created.Errors.Select(e => e.Description)));
        await users.AddToRolesAsync(admin, AppDbContext.PageRoles);
    }

    // No page maintains customer categories and vendors.
    if (!db.Vendors.Any())
    {
        // Only vendors are checked, so categories are added together with them on the first start.
        db.AddRange(new CustomerCategory { Name = "Retail" }, new CustomerCategory { Name = "Wholesale" }, new CustomerCategory { Name = "Government" });
        db.AddRange(new Vendor { Name = "Acme Supplies" }, new Vendor { Name = "Northwind Traders" }, new Vendor { Name = "Contoso Logistics" });
        db.SaveChanges();
    }
}

// Serves installed npm packages from node_modules under /lib.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib"
});
// Authentication sets the user before authorization checks the user's roles.
app.UseAuthentication();
app.UseAuthorization();
app.MapStaticAssets();
app.MapRazorPages();
app.MapControllers();

app.Run();
