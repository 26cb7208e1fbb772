/*
 * Manages sign-in accounts through ASP.NET Core Identity: it lists users, creates and edits them
 * from one form, deletes them, sets a new password without the old one, and grants or withdraws
 * roles. Add and Edit share one routine that copies the form onto the user, turns the blocked and
 * deleted flags into an open-ended lockout, and then hands the user to Identity's create or
 * update. Each Identity result passes through one answer routine, which places Identity's errors
 * under form fields for the page.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Website.Data;

namespace Website.Controllers;

public class UserForm
{
    [Required] public string? FirstName { get; set; }
    [Required] public string? LastName { get; set; }
    [Required, EmailAddress] public string? Email { get; set; }
    public bool EmailConfirmed { get; set; }
    public bool IsBlocked { get; set; }
    public bool IsDeleted { get; set; }
    /// <summary>
    /// Only Add reads this. An absent password is passed as an empty string, so Identity's password
    /// rules reject it and the error appears under Password.
    /// </summary>
    public string? Password { get; set; }
    /// <summary>
    /// Must equal Password; when both are empty the check passes.
    /// </summary>
    [Compare(nameof(Password))] public string? ConfirmPassword { get; set; }
}

public class PasswordForm
{
    [Required] public string? NewPassword { get; set; }
}

[ApiController, Route("api/users"), Authorize(Roles = "Users")]
public class UsersController(UserManager<ApplicationUser> users, RoleManager<IdentityRole> roles) : ControllerBase
{
    [HttpGet]
    public async Task<object> List() => await users.Users
        .Select(u => new { u.Id, u.FirstName, u.LastName, u.Email, u.EmailConfirmed, u.IsBlocked, u.IsDeleted }).ToListAsync();

    [HttpPost]
    public Task<IActionResult> Add(UserForm form) => Save(new ApplicationUser(), form, user => users.CreateAsync(user, form.Password ?? ""));

    [HttpPut("{id}")]
    public async Task<IActionResult> Edit(string id, UserForm form) => await Save(await Find(id), form, users.UpdateAsync);

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id) => Answer(await users.DeleteAsync(await Find(id)));

    [HttpPut("{id}/password")]
    public async Task<IActionResult> ChangePassword(string id, PasswordForm form)
    {
        var user = await Find(id);
        // A reset token lets an administrator set the new password without knowing the old one.
        var token = await users.GeneratePasswordResetTokenAsync(user);
        return Answer(await users.ResetPasswordAsync(user, token, form.NewPassword!), nameof(form.NewPassword));
    }

    [HttpGet("{id}/roles")]
    public async Task<object> Roles(string id)
    {
        var held = await users.GetRolesAsync(await Find(id));
        // Lists every role, each flagged selected when the user already holds it.
        return (await roles.Roles.Select(r => r.Name!).ToListAsync()).Select(name => new { name, selected = held.Contains(name) });
    }

    [HttpPost("{id}/roles/{role}")]
    public async Task<IActionResult> AddRole(string id, string role) => Answer(await users.AddToRoleAsync(await Find(id), role));

    [HttpDelete("{id}/roles/{role}")]
    public async Task<IActionResult> RemoveRole(string id, string role) => Answer(await users.RemoveFromRoleAsync(await Find(id), role));

    /// <summary>
    /// Edit, Delete, the password change and the role actions all find the user here. An unknown id
    /// throws KeyNotFoundException.
    /// </summary>
    async Task<ApplicationUser> Find(string id) => await users.FindByIdAsync(id) ?? throw new KeyNotFoundException(id);

    async Task<IActionResult> Save(ApplicationUser user, UserForm form, Func<ApplicationUser, Task<IdentityResult>> save)
    {
        user.FirstName = form.FirstName;
        user.LastName = form.LastName;
        // The email doubles as the user name, so a duplicate-name error from Identity is shown
        // under Email by Answer.
        user.UserName = user.Email = form.Email;
        user.EmailConfirmed = form.EmailConfirmed;
        user.IsBlocked = form.IsBlocked;
        user.IsDeleted = form.IsDeleted;
        // Identity refuses the sign-in of a locked-out user: a blocked or deleted user stays locked out.
        user.LockoutEnabled = true;
        // MaxValue never expires. Clearing both flags sets null, which lifts the lockout.
        user.LockoutEnd = form.IsBlocked || form.IsDeleted ? DateTimeOffset.MaxValue : null;
        return Answer(await save(user));
    }

    // Identity's messages go under the field they concern.
    IActionResult Answer(IdentityResult result, string passwordField = nameof(UserForm.Password))
    {
        if (result.Succeeded) return Ok();
        foreach (var error in result.Errors)
            ModelState.AddModelError(error.Code.StartsWith("Password") ? passwordField : nameof(UserForm.Email), error.Description);
        return ValidationProblem(ModelState);
    }
}
