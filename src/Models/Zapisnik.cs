/*
 * Zapisniks entity: int key, StudentPredmetId, short ProfesorId, int Ocena, no relationships.
 */
namespace StudentskaAPI.Models
{
    public class Zapisnik
    {
        public int Id { get; set; }
        public int StudentPredmetId { get; set; }
        public short ProfesorId { get; set; }
        public int Ocena { get; set; }
    }
}
