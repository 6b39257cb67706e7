/*
 * Result shapes for answer statistics: response counts per day and per month, answer totals per
 * question category with a percentage, and the option chosen most often for a question. The _zh,
 * _es, _tr, _de and _no properties carry translated text beside the base Category, Question and
 * Value.
 */
namespace Jalraro.Shared.Models
{
    public class MostAnsweredDays
    {
        public DateTime ResponseDate { get; set; }
        public int TotalResponses { get; set; }
    }
    public class MostAnsweredMonths
    {
        /// <summary>
        /// The month is held as a full DateTime value.
        /// </summary>
        public DateTime ResponseMonth { get; set; }
        public int TotalResponses { get; set; }
    }
    public class AnswerStatisticsByCategory
    {
        public string Category { get; set; }
        public string? Category_zh { get; set; }
        public string? Category_es { get; set; }
        public string? Category_tr { get; set; }
        public string? Category_de { get; set; }
        public string? Category_no { get; set; }
        public int TotalAnswers { get; set; }
        /// <summary>
        /// An int, so only a whole-number percentage is held.
        /// </summary>
        public int Percentage { get; set; }
    }
    public class MostChosenOption
    {
        public string Question { get; set; }
        public string? Question_zh { get; set; }
        public string? Question_es { get; set; }
        public string? Question_tr { get; set; }
        public string? Question_de { get; set; }
        public string? Question_no { get; set; }
        public string Value { get; set; }
        public string? Value_zh { get; set; }
        public string? Value_es { get; set; }
        public string? Value_tr { get; set; }
        public string? Value_de { get; set; }
        public string? Value_no { get; set; }
        public int SelectionCount { get; set; }
    }
}
