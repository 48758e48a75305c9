/*
 * Serves create, read, update and delete HTTP endpoints for Zapisnik rows, which are keyed by an
 * int id. Each action opens a FakultetContext of its own and disposes it on return. POST resolves
 * a unique-key clash by retrying recursively with one past the highest id. Unlike the message
 * objects used elsewhere, the 404 and 400 responses here carry no body.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using StudentskaAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace StudentskaAPI.Controllers
{
    /// <summary>
    /// The [controller] token turns the route into api/Zapisniks.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ZapisniksController : ControllerBase
    {
        // GET: api/Zapisniks
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Zapisnik>>> GetZapisniks()
        {
            using var context = new FakultetContext();
            return await context.Zapisniks.ToListAsync();
        }

        // GET: api/Zapisniks/5
        [HttpGet("{id}")]
        public async Task<ActionResult<Zapisnik>> GetZapisnik(int id)
        {
            using var context = new FakultetContext();
            // FindAsync goes to the database, because the fresh context tracks nothing, and yields
            // null when the id is absent.
            var zapisnik = await context.Zapisniks.FindAsync(id);

            if (zapisnik == null)
            {
                return NotFound();
            }

            return zapisnik;
        }

        // PUT: api/Zapisniks/5
        [HttpPut("{id}")]
        public async Task<IActionResult> PutZapisnik(int id, Zapisnik zapisnik)
        {
            using var context = new FakultetContext();
            // A body id that differs from the route id returns a bare 400 before anything is
            // attached.
            if (id != zapisnik.Id)
            {
                return BadRequest();
            }

            // The detached entity is attached as Modified, so every column is updated. A missing
            // row makes SaveChanges throw DbUpdateConcurrencyException.
            context.Entry(zapisnik).State = EntityState.Modified;

            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // The existence check maps a missing row to 404 and rethrows any other concurrency
                // failure.
                if (!await context.Zapisniks.AnyAsync(e => e.Id == id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return NoContent();
        }

        // POST: api/Zapisniks
        [HttpPost]
        public async Task<ActionResult<Zapisnik>> PostZapisnik(Zapisnik zapisnik)
        {
            using var context = new FakultetContext();
            // Insertion uses the id sent in the body, and the database reports a clash as a
            // PostgresException with a unique-violation SqlState.
            context.Zapisniks.Add(zapisnik);
            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
            {
                // Get the id of the last zapisnik (existing one)
                var lastZapisnik = await context.Zapisniks.OrderByDescending(s => s.Id).FirstOrDefaultAsync();
                if (lastZapisnik != null)
                {
                    // For example, a highest stored id of 7 makes this retry use 8, and an empty
                    // table makes it use 1.
                    zapisnik.Id = lastZapisnik.Id + 1;
                }
                else
                {
                    zapisnik.Id = 1;
                }

                // Another request may take that id first: then this one tries the next
                return await PostZapisnik(zapisnik);
            }

            // Returns 201 with a Location header for GetZapisnik and the new id, and the zapisnik
            // as the body.
            return CreatedAtAction("GetZapisnik", new { id = zapisnik.Id }, zapisnik);
        }

        // DELETE: api/Zapisniks/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteZapisnik(int id)
        {
            using var context = new FakultetContext();
            // Fetching first lets an unknown id return 404, and only a found entity is passed to
            // Remove.
            var zapisnik = await context.Zapisniks.FindAsync(id);
            if (zapisnik == null)
            {
                return NotFound();
            }

            context.Zapisniks.Remove(zapisnik);
            await context.SaveChangesAsync();

            return NoContent();
        }
    }
}
