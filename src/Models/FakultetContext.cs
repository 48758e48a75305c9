/*
 * Entity Framework Core context that maps four entity sets to PostgreSQL through Npgsql, using the
 * static ConnectionString, which must be set before a context is first used. Each key column is
 * set up so the database generates no value for it.
 */
using Microsoft.EntityFrameworkCore;

namespace StudentskaAPI.Models
{
    public class FakultetContext : DbContext
    {
        // Set by Program.cs from the "Fakultet" connection string setting.
        public static string? ConnectionString { get; set; }

        public DbSet<Profesor> Profesors { get; set; } = null!;
        public DbSet<Student> Students { get; set; } = null!;
        public DbSet<StudentPredmet> StudentPredmets { get; set; } = null!;
        public DbSet<Zapisnik> Zapisniks { get; set; } = null!;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Reads the static value when this context is configured, so a value assigned after
            // that point only reaches contexts configured later.
            optionsBuilder.UseNpgsql(ConnectionString);
        }

        // The controllers pick the ids themselves, so the database generates none.
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Because of ValueGeneratedNever, an entity added with key 0 is inserted with 0, and
            // tables created by EnsureCreated get no identity columns.
            modelBuilder.Entity<Profesor>().Property(e => e.Id).ValueGeneratedNever();
            modelBuilder.Entity<Student>().Property(e => e.Id).ValueGeneratedNever();
            modelBuilder.Entity<StudentPredmet>().Property(e => e.StudentPredmetId).ValueGeneratedNever();
            modelBuilder.Entity<Zapisnik>().Property(e => e.Id).ValueGeneratedNever();
        }
    }
}
