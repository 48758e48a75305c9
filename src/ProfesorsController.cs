/*
 * Serves create, read, update and delete HTTP endpoints for Profesor rows, which are keyed by a
 * short id. Each action opens its own FakultetContext and disposes it on return, so requests share
 * no tracked entities. If POST hits a unique-key clash, it picks one past the highest stored id
 * and calls itself again. PUT and DELETE answer 404 with a JSON message when the row is absent.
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
    /// The [controller] token resolves to the class name without its Controller suffix, which gives
    /// api/Profesors.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ProfesorsController : ControllerBase
    {
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Profesor>>> GetProfesors() 
        {
            using var context = new FakultetContext();
            return await context.Profesors.ToListAsync();
        }

        [HttpGet("{id}")]
        public async Task<ActionResult<Profesor>> GetProfesor(short id)
        {
            using var context = new FakultetContext();
            // FindAsync looks the row up by primary key, and since this context is new, nothing is
            // tracked, so it queries the database.
            var profesor = await context.Profesors.FindAsync(id);

            if (profesor == null)
            {
                return NotFound(new { message = "Profesor not found!" });
            }

            return profesor;
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> PutProfesor(short id, Profesor profesor)
        {
            using var context = new FakultetContext();
            if (id != profesor.Id)
            {
                return BadRequest(new { message = "Id is not the same!" });
            }

            // Marking the detached entity Modified makes SaveChanges update every mapped column
            // without loading the row first. If no row has that id, zero rows change and EF throws
            // DbUpdateConcurrencyException.
            context.Entry(profesor).State = EntityState.Modified;

            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Only a missing row becomes a 404, and any other concurrency failure is rethrown.
                if (!await context.Profesors.AnyAsync(s => s.Id == id))
                {
                    return NotFound(new { message = "Profesor not found!" });
                }
                else
                {
                    throw;
                }
            }

            return NoContent();
        }

        [HttpPost]
        public async Task<ActionResult<Profesor>> PostProfesor(Profesor profesor)
        {
            using var context = new FakultetContext();
            context.Profesors.Add(profesor);
            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
            {
                // Get the id of the last profesor (existing)
                var lastProfesor = await context.Profesors.OrderByDescending(s => s.Id).FirstOrDefaultAsync();
                if (lastProfesor != null)
                {
                    // The sum is computed as an int and cast back to short. A highest id of 41
                    // gives 42, while a highest id of 32767 casts to -32768.
                    profesor.Id = (short)(lastProfesor.Id + 1);
                }
                else
                {
                    profesor.Id = 1;
                }

                // Another request may take that id first: then this one tries the next
                return await PostProfesor(profesor);
            }

            // Returns 201 with a Location header built from the GetProfesor route and the saved
            // id, and the entity as the body.
            return CreatedAtAction("GetProfesor", new { id = profesor.Id }, profesor);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteProfesor(short id)
        {
            using var context = new FakultetContext();
            var profesor = await context.Profesors.FindAsync(id);
            if (profesor == null)
            {
                return NotFound(new { message = "Profesor not found!" });
            }

            context.Profesors.Remove(profesor);
            await context.SaveChangesAsync();

            return NoContent();
        }
    }
}
