/*
 * Maps a row of the option table: the base Value with translated variants, plus the input type and
 * optional follow-up question that QuestionRepository reads from question_options.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalraro.Shared.Models
{
    [Table("option")]
    public class OptionModel
    {
        public int Id { get; set; }

        public string Value { get; set; } = string.Empty;
        public string? Value_zh { get; set; }
        public string? Value_es { get; set; }
        public string? Value_tr { get; set; }
        public string? Value_de { get; set; }
        public string? Value_no { get; set; }

            public int InputTypeId { get; set; }

        /// <summary>
        /// Null for fallback options and for links that name no follow-up question.
        /// </summary>
        public int? FollowUpQuestionId { get; set; }
    }
}
