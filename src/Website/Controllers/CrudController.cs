using System.Data.Common;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Website.Data;

namespace Website.Controllers;

// The plain list, add, edit and delete of one kind of record; each controller adds its route, role and what differs.
[ApiController]
public abstract class CrudController<T>(AppDbContext db) : ControllerBase where T : Entity
{
    // Where it is set, the server makes each new record's Number from it and the record's running count.
    protected virtual string? NumberPrefix => null;

    protected virtual IQueryable<T> Query() => db.Set<T>();

    [HttpGet]
    public async Task<List<T>> List() => await Query().AsNoTracking().ToListAsync();

    [HttpPost]
    public async Task<T> Add(T item)
    {
        db.Add(item);
        await db.SaveChangesAsync();
        if (NumberPrefix != null)
        {
            db.Entry(item).Property("Number").CurrentValue = $"{NumberPrefix}{item.Id:D4}";
            await db.SaveChangesAsync();
        }
        return item;
    }

    [HttpPut("{id:int}")]
    public async Task<T> Edit(int id, T item)
    {
        item.Id = id;
        db.Update(item);
        if (NumberPrefix != null) db.Entry(item).Property("Number").IsModified = false;
        await db.SaveChangesAsync();
        return item;
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        try
        {
            await db.Set<T>().Where(e => e.Id == id).ExecuteDeleteAsync();
        }
        catch (DbException)
        {
            return BadRequest(new { message = "This record is used by another record and can't be deleted." });
        }
        return Ok();
    }
}
