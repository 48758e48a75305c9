/*
 * StudentPredmets entity: own int key, plus plain StudentId and PredmetId columns.
 */
namespace StudentskaAPI.Models
{
    public class StudentPredmet
    {
        public int StudentPredmetId { get; set; }
        public int StudentId { get; set; }
        public int PredmetId { get; set; }
    }
}
