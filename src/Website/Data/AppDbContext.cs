/*
 * Holds the Identity tables alongside the customer and vendor records, and names the seven page
 * roles that startup creates and gives to the administrator. The model adds restricted foreign
 * keys, so deleting a referenced group, category, customer or vendor fails in the database. The
 * shared delete action catches that failure and returns its message.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Website.Data;

public class AppDbContext(DbContextOptions<AppDbContext> options) : IdentityDbContext<ApplicationUser>(options)
{
    /// <summary>
    /// Each name is both an Identity role and a role that a controller's Authorize attribute
    /// requires.
    /// </summary>
    public static readonly string[] PageRoles =
        ["Customers", "CustomerContacts", "CustomerGroups", "VendorContacts", "VendorGroups", "VendorCategories", "Users"];

    public DbSet<Customer> Customers { get; set; } = null!;
    public DbSet<CustomerContact> CustomerContacts { get; set; } = null!;
    public DbSet<CustomerGroup> CustomerGroups { get; set; } = null!;
    public DbSet<CustomerCategory> CustomerCategories { get; set; } = null!;
    public DbSet<Vendor> Vendors { get; set; } = null!;
    public DbSet<VendorContact> VendorContacts { get; set; } = null!;
    public DbSet<VendorGroup> VendorGroups { get; set; } = null!;
    public DbSet<VendorCategory> VendorCategories { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Configures Identity's own tables first; without this call their keys would be missing
        // from the model.
        base.OnModelCreating(builder);
        // A record in use by another can't be deleted: the database refuses it.
        builder.Entity<Customer>().HasOne<CustomerGroup>().WithMany().HasForeignKey(c => c.CustomerGroupId).OnDelete(DeleteBehavior.Restrict);
        builder.Entity<Customer>().HasOne<CustomerCategory>().WithMany().HasForeignKey(c => c.CustomerCategoryId).OnDelete(DeleteBehavior.Restrict);
        builder.Entity<CustomerContact>().HasOne<Customer>().WithMany().HasForeignKey(c => c.CustomerId).OnDelete(DeleteBehavior.Restrict);
        builder.Entity<VendorContact>().HasOne<Vendor>().WithMany().HasForeignKey(c => c.VendorId).OnDelete(DeleteBehavior.Restrict);
    }
}
