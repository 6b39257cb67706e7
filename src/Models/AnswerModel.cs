/*
 * Maps one row of the answer table: a user's option choice for a question, with an optional rating
 * or free text and the time of answering.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalraro.Shared.Models
{
    [Table("answer")]
    public class AnswerModel
    {
        public AnswerModel() { }

        /// <summary>
        /// [Key] keeps Id out of GenericRepository inserts and makes it the column that Delete and
        /// Update match on.
        /// </summary>
        [Key]
        public int Id { get;  }

        public int QuestionId { get; set; }

        public int OptionId { get; set; }

        public required string UserId { get; set; }

        public int? Rating { get; set; }

        public string? FreeText { get; set; }

        /// <summary>
        /// Defaults to local time at the moment the object is constructed.
        /// </summary>
        public DateTime AnsweredAt { get; set; } = DateTime.Now;
    }
}
