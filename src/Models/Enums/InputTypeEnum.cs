/*
 * Kinds of answer input, numbered from 1 so an unset value of 0 matches no member; each Display
 * name supplies a readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalraro.Shared.Models.Enums;

public enum InputTypeEnum
{
    [Display(Name = "Yes, No")]
    YesNo = 1,

    [Display(Name = "Rate from 1 to 5")]
    Scale1to5 = 2,

    [Display(Name = "Multiple Choice")]
    MultipleChoice = 3,

    [Display(Name = "Rating Scale from 1 to 5")]
    RatingScale = 4,

    [Display(Name = "Frequency Scale from 1 to 5 ")]
    FrequencyRating = 5,

    [Display(Name = "Open Text")]
    OpenText = 6
}
