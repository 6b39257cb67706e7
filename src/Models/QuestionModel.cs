using System.ComponentModel.DataAnnotations.Schema;

namespace Jalraro.Shared.Models
{
    [Table("question")]
    public class QuestionModel
    {
        /// <summary>
        /// localizeText finds the translated fields by the exact names Category_ and Question_ plus
        /// the culture code. Renaming them silently drops that language, and a new language needs
        /// matching fields here and in OptionModel.
        /// </summary>
        public int Id { get; set; }
        public string? Category { get; set; } // Matches "category" column
        public string? Category_zh { get; set; } // Appended category (Chinese)
        public string? Category_es { get; set; } // Appended category (Spanish)
        public string? Category_tr { get; set; } // Appended category (Turkish)
        public string? Category_de { get; set; } // Appended category (German)
        public string? Category_no { get; set; } // Appended category (Norwegian)
        public string? Description { get; set; } // Matches "description" column
        public string? Title { get; set; } // Matches "title" column
        public string? Question { get; set; } // Matches "question" column
        public string? Question_zh { get; set; } // Appended question (Chinese)
        public string? Question_es { get; set; } // Appended question (Spanish)
        public string? Question_tr { get; set; } // Appended question (Turkish)
        public string? Question_de { get; set; } // Appended question (German)
        public string? Question_no { get; set; } // Appended question (Norwegian)
        public string? Image { get; set; } // Matches "image" column
    }
    /// <summary>
    /// Options lives only on this subclass, so GenericRepository&lt;QuestionModel&gt; never treats
    /// it as a column.
    /// </summary>
    public class SurveyModel : QuestionModel
    {
        public List<OptionModel> Options { get; set; } = new(); // Options for the question
    }
}
