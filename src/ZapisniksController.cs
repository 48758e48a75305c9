using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using StudentskaAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace StudentskaAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ZapisniksController : ControllerBase
    {
        // GET: api/Zapisniks
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Zapisnik>>> GetZapisniks()
        {
            return await new FakultetContext().Zapisniks.ToListAsync();
        }

        // GET: api/Zapisniks/5
        [HttpGet("{id}")]
        public async Task<ActionResult<Zapisnik>> GetZapisnik(int id)
        {
            var zapisnik = await new FakultetContext().Zapisniks.FindAsync(id);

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
            var context = new FakultetContext();
            if (id != zapisnik.Id)
            {
                return BadRequest();
            }

            context.Entry(zapisnik).State = EntityState.Modified;

            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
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
            var context = new FakultetContext();
            context.Zapisniks.Add(zapisnik);
            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateException)
            {
                // Get the id of the last zapisnik (existing one)
                var lastZapisnik = await context.Zapisniks.OrderByDescending(s => s.Id).FirstOrDefaultAsync();
                if (lastZapisnik != null)
                {
                    zapisnik.Id = lastZapisnik.Id + 1;
                }
                else
                {
                    zapisnik.Id = 1;
                }

                context.Zapisniks.Add(zapisnik);
                await context.SaveChangesAsync();
            }

            return CreatedAtAction("GetZapisnik", new { id = zapisnik.Id }, zapisnik);
        }

        // DELETE: api/Zapisniks/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteZapisnik(int id)
        {
            var context = new FakultetContext();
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
