/*
 * One recorded answer: the questionnaire id, the question text, and whether the answer was yes.
 */
namespace RenteRo.Views.Home.Questionnaire.Models
{
    public class ResultModel
    {
        public long Id { get; set; }
        public string Question { get; set; }
        public bool Result { get; set; }
    }
}
