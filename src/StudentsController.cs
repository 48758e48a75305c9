/*
 * Serves create, read, update and delete HTTP endpoints for Student rows, which are keyed by an
 * int id. Every action builds a FakultetContext that is disposed when the action ends, so state is
 * never shared across requests. A POST that fails on a unique constraint retries with one past the
 * highest existing id, using a new context each time. PUT and DELETE return a JSON 404 message for
 * ids that do not exist.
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
    /// The route resolves to api/Students.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class StudentsController : ControllerBase
    {
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Student>>> GetStudents()
        {
            using var context = new FakultetContext();
            return await context.Students.ToListAsync();
        }

        [HttpGet("{id}")]
        public async Task<ActionResult<Student>> GetStudent(int id)
        {
            using var context = new FakultetContext();

            // FindAsync queries by primary key and returns null when there is no match, which
            // leads to the 404 below.
            var student = await context.Students.FindAsync(id);

            if (student == null)
            {
                return NotFound(new { message = "Student not found!" });
            }

            return student;
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> PutStudent(int id, Student student)
        {
            using var context = new FakultetContext();
            if (id != student.Id)
            {
                return BadRequest(new { message = "Id is not the same!" });
            }

            // Modified state writes every column of the posted student without fetching it first.
            // An id with no row makes SaveChanges throw DbUpdateConcurrencyException.
            context.Entry(student).State = EntityState.Modified;

            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Rechecking existence separates a deleted or never-stored row, which gets 404,
                // from other concurrency failures, which are rethrown.
                if (!await context.Students.AnyAsync(s => s.Id == id))
                {
                    return NotFound(new { message = "Student not found!" });
                }
                else
                {
                    throw;
                }
            }

            return NoContent();
        }

        [HttpPost]
        public async Task<ActionResult<Student>> PostStudent(Student student)
        {
            using var context = new FakultetContext();
            context.Students.Add(student);
            try
            {
                // The when filter catches only PostgreSQL unique violations, and any other save
                // error propagates to the caller.
                await context.SaveChangesAsync();
            }
            catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
            {
                // Get the id of the last student (existing one)
                var lastStudent = await context.Students.OrderByDescending(s => s.Id).FirstOrDefaultAsync();
                if (lastStudent != null)
                {
                    // For example, if the highest stored id is 99, the retry inserts with id 100.
                    student.Id = lastStudent.Id + 1;
                }
                else
                {
                    student.Id = 1;
                }

                // Another request may take that id first: then this one tries the next
                return await PostStudent(student);
            }

            // Returns 201 whose Location header points at GetStudent for this id, with the student
            // as the body.
            return CreatedAtAction("GetStudent", new { id = student.Id }, student);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteStudent(int id)
        {
            using var context = new FakultetContext();
            var student = await context.Students.FindAsync(id);
            if (student == null)
            {
                return NotFound(new { message = "Student not found!" });
            }

            // Remove only marks the loaded entity as deleted, and the DELETE statement runs at
            // SaveChangesAsync.
            context.Students.Remove(student);
            await context.SaveChangesAsync();

            return NoContent();
        }
    }
}
