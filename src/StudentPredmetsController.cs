/*
 * Serves create, read, update and delete HTTP endpoints for StudentPredmet rows, which are keyed
 * by an int StudentPredmetId. Each action creates and disposes its own FakultetContext, so no
 * entity tracking carries over between calls. POST handles a unique-key clash by setting the id to
 * one past the current maximum and recursing with a fresh context. PUT turns a concurrency failure
 * on a missing row into 404, and DELETE reads the row before removing it.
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
    /// Routed at api/StudentPredmets, from the class name without Controller.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class StudentPredmetsController : ControllerBase
    {
        [HttpGet]
        public async Task<ActionResult<IEnumerable<StudentPredmet>>> GetStudentPredmets()
        {
            using var context = new FakultetContext();
            return await context.StudentPredmets.ToListAsync();
        }

        [HttpGet("{id}")]
        public async Task<ActionResult<StudentPredmet>> GetStudentPredmet(int id)
        {
            using var context = new FakultetContext();

            // FindAsync searches by primary key. A fresh context holds no tracked entities, so the
            // lookup always reaches the database.
            var studentPredmet = await context.StudentPredmets.FindAsync(id);

            if (studentPredmet == null)
            {
                return NotFound(new { message = "StudentPredmet not found!" });
            }

            return studentPredmet;
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> PutStudentPredmet(int id, StudentPredmet studentPredmet)
        {
            // The id check runs before a context is created, so a mismatched body returns 400
            // without opening a database connection.
            if (id != studentPredmet.StudentPredmetId)
            {
                return BadRequest(new { message = "Id is not the same!" });
            }

            using var context = new FakultetContext();

            // Setting the state to Modified attaches the body entity and makes SaveChanges write
            // all of its columns. If no row matches, EF throws DbUpdateConcurrencyException
            // because zero rows were affected.
            context.Entry(studentPredmet).State = EntityState.Modified;

            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // The existence query decides between 404 for a missing row and a rethrow for any
                // other concurrency failure.
                if (!await context.StudentPredmets.AnyAsync(s => s.StudentPredmetId == id))
                {
                    return NotFound(new { message = "StudentPredmet not found!" });
                }
                else
                {
                    throw;
                }
            }

            return NoContent();
        }

        [HttpPost]
        public async Task<ActionResult<StudentPredmet>> PostStudentPredmet(StudentPredmet studentPredmet)
        {
            using var context = new FakultetContext();
            // Add marks the entity for insertion with whatever StudentPredmetId the body carries.
            context.StudentPredmets.Add(studentPredmet);
            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
            {
                // Get last id of StudentPredmet + 1
                var lastStudentPredmet = await context.StudentPredmets.OrderByDescending(s => s.StudentPredmetId).FirstOrDefaultAsync();
                if (lastStudentPredmet != null)
                {
                    // For example, with a highest stored StudentPredmetId of 12, the retry uses
                    // 13. An empty table gives 1.
                    studentPredmet.StudentPredmetId = lastStudentPredmet.StudentPredmetId + 1;
                }
                else
                {
                    studentPredmet.StudentPredmetId = 1;
                }

                // Another request may take that id first: then this one tries the next
                return await PostStudentPredmet(studentPredmet);
            }

            // Responds 201 with a Location header for GetStudentPredmet and the saved id, and the
            // entity as the body.
            return CreatedAtAction("GetStudentPredmet", new { id = studentPredmet.StudentPredmetId }, studentPredmet);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteStudentPredmet(int id)
        {
            using var context = new FakultetContext();
            // Loading the row first means a missing id returns 404 before Remove or SaveChanges
            // are called.
            var studentPredmet = await context.StudentPredmets.FindAsync(id);
            if (studentPredmet == null)
            {
                return NotFound(new { message = "StudentPredmet not found!" });
            }

            context.StudentPredmets.Remove(studentPredmet);
            await context.SaveChangesAsync();

            return NoContent();
        }
    }
}
