/*
 * Students entity: an int key plus nullable Ime and Prezime strings.
 */
namespace StudentskaAPI.Models
{
    public class Student
    {
        public int Id { get; set; }
        public string? Ime { get; set; }
        public string? Prezime { get; set; }
    }
}
