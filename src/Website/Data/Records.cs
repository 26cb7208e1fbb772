/*
 * Defines the stored shapes. The application user adds names and block and delete flags. Every
 * record derives from a base with an Id and a required Name. Records add an optional Description,
 * while customers and contacts add a server-made Number and a required owner id. The Required and
 * EmailAddress attributes decide which input the API rejects and which field messages the pages
 * show.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Identity;

namespace Website.Data;

public class ApplicationUser : IdentityUser
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public bool IsBlocked { get; set; }
    public bool IsDeleted { get; set; }
}

public abstract class Entity
{
    public int Id { get; set; }
    /// <summary>
    /// Nullable, so a missing name reaches validation as null and fails Required.
    /// </summary>
    [Required] public string? Name { get; set; }
}

public abstract class Record : Entity
{
    public string? Description { get; set; }
}

public class CustomerCategory : Entity;
public class Vendor : Entity;
public class CustomerGroup : Record;
public class VendorGroup : Record;
public class VendorCategory : Record;

public class Customer : Record
{
    /// <summary>
    /// Set by the server from the controller's prefix and the Id; API edits leave it unchanged.
    /// </summary>
    public string? Number { get; set; }
    /// <summary>
    /// Nullable so that an omitted id fails Required; a plain int would default to 0 and pass.
    /// </summary>
    [Required] public int? CustomerGroupId { get; set; }
    [Required] public int? CustomerCategoryId { get; set; }
    [Required] public string? Street { get; set; }
    [Required] public string? City { get; set; }
    [Required] public string? State { get; set; }
    [Required] public string? ZipCode { get; set; }
    [Required] public string? Country { get; set; }
    [Required] public string? PhoneNumber { get; set; }
    public string? FaxNumber { get; set; }
    [Required, EmailAddress] public string? EmailAddress { get; set; }
    public string? Website { get; set; }
    public string? WhatsApp { get; set; }
    public string? LinkedIn { get; set; }
    public string? Facebook { get; set; }
    public string? Instagram { get; set; }
    public string? TwitterX { get; set; }
    public string? TikTok { get; set; }
}

public abstract class Contact : Record
{
    public string? Number { get; set; }
    [Required] public string? PhoneNumber { get; set; }
    [Required, EmailAddress] public string? EmailAddress { get; set; }
    [Required] public string? JobTitle { get; set; }
}

public class CustomerContact : Contact
{
    [Required] public int? CustomerId { get; set; }
}

public class VendorContact : Contact
{
    [Required] public int? VendorId { get; set; }
}
