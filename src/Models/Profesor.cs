/*
 * Profesors entity: a short key plus nullable Ime and Prezime strings.
 */
namespace StudentskaAPI.Models
{
    public class Profesor
    {
        public short Id { get; set; }
        public string? Ime { get; set; }
        public string? Prezime { get; set; }
    }
}
