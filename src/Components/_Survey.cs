/*
 * A Blazor component that shows one survey question at a time from the API, lets the user answer
 * it, and then moves to a follow-up question or another unanswered question for today. On the
 * first render it reads the device id and language from local storage and turns the language into
 * a culture code. It then loads a question into Survey, and BuildRenderTree draws each option
 * according to its input type. Every answer goes through SaveAnswer, which posts an AnswerModel
 * and raises OnAnswerSaved. After that, followUpId decides whether LoadQuestion or
 * LoadRandomQuestion runs next. When the server reports success but returns no question, a
 * thank-you message replaces the form.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Runtime.CompilerServices;

namespace Jalraro.Shared.Components;

public class _Survey : ComponentBase
{
    /// <summary>
    /// Indexed by option position in GetButtonStyle, which wraps the index with modulo; both arrays
    /// hold the same five values, from lightest to darkest.
    /// </summary>
    private readonly string[] likertColors = { "#CAD2C5", "#84A98C", "#52796F", "#354F52", "#2F3E46"};
    private readonly string[] frequencyColors = { "#CAD2C5", "#84A98C", "#52796F", "#354F52", "#2F3E46"};
    /// <summary>
    /// Ids of the checked MultipleChoice options. OnMultipleChoiceChanged fills it, the render
    /// reads it to set each checkbox, and SaveMultipleChoice empties it after submitting.
    /// </summary>
    private List<int> selectedOptions = new List<int>();
    /// <summary>
    /// One entry is added per option on every render, and the list is emptied only when a question
    /// loads, so it can hold repeats. The only thing read from it is whether MultipleChoice is
    /// present.
    /// </summary>
    private List<Models.Enums.InputTypeEnum> inputTypes = new List<Models.Enums.InputTypeEnum>();
    /// <summary>
    /// Ratings given on the current question. RatingChanged compares its count with the option
    /// count to decide when to load the next question.
    /// </summary>
    private List<int> ratings = new List<int>();
    /// <summary>
    /// Replaced whenever a question loads. SaveAnswer takes QuestionId from it, so it must still
    /// hold the answered question when a save runs.
    /// </summary>
    private Models.SurveyModel Survey { get; set; } = new Models.SurveyModel();

    /// <summary>
    /// Set once in OnAfterRenderAsync and passed to both question fetches.
    /// </summary>
    public string cultureCode { get; set; }
    /// <summary>
    /// Bound to every OpenText field on the current question. It is cleared only after a successful
    /// save, so text from a failed save stays in the field.
    /// </summary>
    private string FreeText = "";

    [Inject] private Services.CultureService CultureService { get; set; }
    [Inject] private IStringLocalizer<Resources.Strings> Localizer { get; set; }
    [Inject] private Services.LocalStorageService LocalStorageService { get; set; }
    [Inject] private Api.ApiService ApiService { get; set; }

    [Parameter]
    public EventCallback OnAnswerSaved { get; set; }

    /// <summary>
    /// Makes the first-render load run only once.
    /// </summary>
    private bool isLoaded = false;
    /// <summary>
    /// Follow-up question id taken from the last chosen option. A null value means the next
    /// question comes from LoadRandomQuestion.
    /// </summary>
    private int? followUpId = null;
    /// <summary>
    /// Set when the server has no question left for today, which switches the render to the
    /// thank-you branch. This component only ever sets it to true.
    /// </summary>
    private bool hasNoMoreSurveysToday = false;
    /// <summary>
    /// Id of the question last shown through LoadRandomQuestion, used to spot the server returning
    /// the same question again.
    /// </summary>
    private int _SurveyId { get; set; }

    [Inject] private ISnackbar Snackbar { get; set; }

    /// <summary>
    /// Device id from local storage, sent with each fetch and each answer as the user id.
    /// </summary>
    private string _UserId { get; set; }

    /// <summary>
    /// The sequence numbers are fixed constants tied to their source position so the renderer can
    /// diff successive renders; new elements need new, unique constants.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-2 ml-2 mr-5 border bg-gray-100 rounded-lg p-4 max-w-screen-sm shadow-[12px_12px_0px_2px_rgba(200,200,200,0.9)]");
        // Shown once the server reports no unanswered questions for today; it holds three centred
        // lines of localized text.
        if (hasNoMoreSurveysToday)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex justify-center mt-2");
            builder.OpenComponent<MudText>(4);
            builder.AddComponentParameter(5, "Typo", Typo.subtitle1);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, Localizer["SurveyThankyouTitle"].Value)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex justify-center mt-2");
            builder.OpenComponent<MudText>(11);
            builder.AddComponentParameter(12, "Typo", Typo.subtitle2);
            builder.AddComponentParameter(13, "Color", Color.Primary);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(15, Localizer["SurveyThankyouText1"].Value)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "flex justify-center mt-2");
            builder.OpenComponent<MudText>(19);
            builder.AddComponentParameter(20, "Typo", Typo.subtitle2);
            builder.AddComponentParameter(21, "Color", Color.Primary);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, Localizer["SurveyThankyouText2"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Header row: a column with category, description and question text, plus an image
            // beside it only when Survey.Image is non-empty.
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "flex");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "flex flex-col flex-1");
            builder.OpenComponent<MudText>(28);
            builder.AddComponentParameter(29, "Typo", Typo.subtitle2);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, Survey.Category)));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(33);
            builder.AddComponentParameter(34, "Typo", Typo.subtitle2);
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddContent(36, Survey.Description)));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(38);
            builder.AddComponentParameter(39, "Typo", Typo.subtitle1);
            builder.AddComponentParameter(40, "Color", Color.Primary);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(content => content.AddContent(42, Survey.Question)));
            builder.CloseComponent();
            builder.CloseElement();
            if (!string.IsNullOrEmpty(Survey.Image))
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "flex flex-col md:ml-4");
                builder.OpenComponent<MudImage>(45);
                builder.AddComponentParameter(46, "Src", Survey.Image);
                builder.AddComponentParameter(47, "Alt", "Survey Image");
                builder.AddComponentParameter(48, "Class", "rounded-lg shadow-md");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<MudDivider>(50);
            builder.AddComponentParameter(51, "Class", "mt-4 mb-5");
            builder.CloseComponent();
            builder.AddMarkupContent(52, "<div class=\"grid grid-cols-1\"></div>");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "grid grid-cols-1 gap-1");
            // Pairs each option with its zero-based position. The position drives the YesNo colour
            // and the colour of the scale buttons.
            foreach (var option in Survey.Options.Select((value, index) => new { value, index }))
            {
                switch ((Models.Enums.InputTypeEnum)option.value.InputTypeId)
                {
                    case Models.Enums.InputTypeEnum.YesNo:
                        // This list is read only for MultipleChoice, which decides whether one
                        // shared submit button is added after all the checkboxes.
                        inputTypes.Add(Models.Enums.InputTypeEnum.YesNo);
                        builder.OpenComponent<MudButton>(55);
                        builder.AddComponentParameter(56, "FullWidth", true);
                        builder.AddComponentParameter(57, "Variant", Variant.Filled);
                        // The second option (index 1) is drawn Tertiary and every other option
                        // Primary; for a Yes/No pair, Yes is Primary and No is Tertiary.
                        builder.AddComponentParameter(58, "Color", option.index == 1 ? Color.Tertiary : Color.Primary);
                        builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOptionSelected(option.value)));
                        builder.AddComponentParameter(60, "Class", "w-full");
                        builder.AddAttribute(61, "ChildContent", (RenderFragment)(content => content.AddContent(62, option.value.Value)));
                        builder.CloseComponent();
                        break;
                    case Models.Enums.InputTypeEnum.Scale1to5:
                        inputTypes.Add(Models.Enums.InputTypeEnum.Scale1to5);
                        builder.OpenComponent<MudButton>(63);
                        builder.AddComponentParameter(64, "FullWidth", true);
                        builder.AddComponentParameter(65, "Variant", Variant.Filled);
                        // Example: index 3 gives "color: white;background-color: #354F52;".
                        builder.AddComponentParameter(66, "Style", GetButtonStyle(option.index, "likert"));
                        builder.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOptionSelected(option.value)));
                        builder.AddComponentParameter(68, "Class", "w-full");
                        builder.AddAttribute(69, "ChildContent", (RenderFragment)(content => content.AddContent(70, option.value.Value)));
                        builder.CloseComponent();
                        break;
                    case Models.Enums.InputTypeEnum.MultipleChoice:
                        inputTypes.Add(Models.Enums.InputTypeEnum.MultipleChoice);
                        builder.OpenComponent<MudCheckBox<bool>>(71);
                        builder.AddComponentParameter(72, "Row", "true");
                        // The checked state is read from selectedOptions on each render, so ticks
                        // survive re-renders until submit clears the list.
                        builder.AddComponentParameter(73, "Value", IsOptionSelected(option.value.Id));
                        // Checking a box only records the id; nothing is saved until the shared
                        // submit button is pressed.
                        builder.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool isChecked) => OnMultipleChoiceChanged(isChecked, option.value)));
                        builder.AddComponentParameter(75, "Label", option.value.Value);
                        builder.AddComponentParameter(76, "Size", Size.Small);
                        builder.AddComponentParameter(77, "Class", "custom-checkbox-fix mb-2");
                        builder.CloseComponent();
                        break;
                    case Models.Enums.InputTypeEnum.RatingScale:
                        inputTypes.Add(Models.Enums.InputTypeEnum.RatingScale);
                        builder.OpenComponent<MudText>(78);
                        builder.AddComponentParameter(79, "Typo", Typo.subtitle1);
                        builder.AddComponentParameter(80, "Class", "ml-2");
                        builder.AddAttribute(81, "ChildContent", (RenderFragment)(content => content.AddContent(82, option.value.Value)));
                        builder.CloseComponent();
                        builder.OpenComponent<MudRating>(84);
                        // Each RatingScale option gets its own rating control, and each change is
                        // saved at once through RatingChanged.
                        builder.AddComponentParameter(85, "SelectedValueChanged", EventCallback.Factory.Create<int>(this, (int rating) => RatingChanged(rating, option.value)));
                        builder.AddComponentParameter(86, "Size", Size.Medium);
                        // Both icons use the same square path, so only the full and empty colours
                        // tell selected from unselected.
                        builder.AddComponentParameter(87, "FullIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"18\" width=\"18\" x=\"3\" y=\"3\"/></g></g>");
                        builder.AddComponentParameter(88, "EmptyIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"18\" width=\"18\" x=\"3\" y=\"3\"/></g></g>");
                        builder.AddComponentParameter(89, "FullIconColor", (Color?)Color.Primary);
                        builder.AddComponentParameter(90, "EmptyIconColor", (Color?)Color.Tertiary);
                        builder.CloseComponent();
                        break;
                    case Models.Enums.InputTypeEnum.FrequencyRating:
                        inputTypes.Add(Models.Enums.InputTypeEnum.FrequencyRating);
                        builder.OpenComponent<MudButton>(91);
                        builder.AddComponentParameter(92, "FullWidth", true);
                        builder.AddComponentParameter(93, "Variant", Variant.Filled);
                        builder.AddComponentParameter(94, "Style", GetButtonStyle(option.index, "frequency"));
                        builder.AddComponentParameter(95, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOptionSelected(option.value)));
                        builder.AddComponentParameter(96, "Class", "w-full");
                        builder.AddAttribute(97, "ChildContent", (RenderFragment)(content => content.AddContent(98, option.value.Value)));
                        builder.CloseComponent();
                        break;
                    case Models.Enums.InputTypeEnum.OpenText:
                        inputTypes.Add(Models.Enums.InputTypeEnum.OpenText);
                        builder.OpenComponent<MudTextField<string>>(99);
                        builder.AddComponentParameter(100, "Label", option.value.Value);
                        builder.AddComponentParameter(101, "Variant", Variant.Filled);
                        builder.AddComponentParameter(102, "FullWidth", true);
                        builder.AddComponentParameter(103, "Value", FreeText);
                        builder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => FreeText = value));
                        builder.CloseComponent();
                        builder.OpenComponent<MudButton>(106);
                        builder.AddComponentParameter(107, "FullWidth", true);
                        builder.AddComponentParameter(108, "Variant", Variant.Filled);
                        builder.AddComponentParameter(109, "Color", Color.Primary);
                        // The lambda reads the FreeText field when the button is clicked, so it
                        // sends the latest typed text rather than the value at render time.
                        builder.AddComponentParameter(110, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOptionSelected(option.value, FreeText)));
                        builder.AddComponentParameter(111, "Class", "w-full");
                        builder.AddAttribute(112, "ChildContent", (RenderFragment)(content => content.AddContent(113, Localizer["SubmitBtn"].Value)));
                        builder.CloseComponent();
                        break;
                }
            }
            // A single submit button serves all checkboxes, and each checked option is saved as a
            // separate answer.
            if (inputTypes.IndexOf(Models.Enums.InputTypeEnum.MultipleChoice) > -1)
            {
                builder.OpenComponent<MudButton>(114);
                builder.AddComponentParameter(115, "FullWidth", true);
                builder.AddComponentParameter(116, "Variant", Variant.Filled);
                builder.AddComponentParameter(117, "Color", Color.Primary);
                builder.AddComponentParameter(118, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveMultipleChoice));
                builder.AddComponentParameter(119, "Class", "w-full");
                builder.AddAttribute(120, "ChildContent", (RenderFragment)(content => content.AddContent(121, Localizer["SubmitBtn"].Value)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        // Inline style that removes the vertical padding on checkbox icons and aligns them to the
        // top of the label.
        builder.AddMarkupContent(123, "<style>\r\n\r\n.custom-checkbox-fix .mud-icon-button {\r\n    padding-top: 0px !important;\r\n    padding-bottom: 0px !important;\r\n    align-self: flex-start;\r\n}\r\n\r\n</style>");
    }

    protected override async Task OnInitializedAsync()
    {
       
    }
    /// <summary>
    /// Runs only on the first render. It reads the device id and stored language, falling back to
    /// "English" when none is stored, then loads a question and re-renders.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if(firstRender && !isLoaded)
        {
            _UserId = await LocalStorageService.GetDeviceIdAsync();
            var deviceLanguage = await LocalStorageService.GetLanguageAsync() ?? "English";

            cultureCode = CultureService.GetCultureCode(deviceLanguage);

            await LoadRandomQuestion();

            isLoaded = true;
            StateHasChanged();
        }
      

    }

    /// <summary>
    /// askAgain limits the retry to one extra call: the inner call passes false, so the recursion
    /// is at most one level deep.
    /// </summary>
    private async Task LoadRandomQuestion(bool askAgain = true)
    {
        try
        {
            // Cleared before the fetch so the next render rebuilds the list for the new question.
            inputTypes.Clear();

            var response = await ApiService.GetUnansweredSurveyQuestionForToday(cultureCode, _UserId);

            // Success with no data means there are no more questions for today. In that case
            // Survey and _SurveyId keep their previous values.
            if (response.Success && response.Data == null)
            {
                hasNoMoreSurveysToday = true;
                StateHasChanged();
                return;
            }

            if (response.Success && response.Data != null)
            {
                Survey = response.Data;
                // If the server returns the question just shown, it is asked once more; when that
                // brings the same id back, for example the only one left today, it is shown again.
                if (_SurveyId == Survey.Id && askAgain)
                {
                    await LoadRandomQuestion(false);
                    return;
                }
                else
                    _SurveyId = Survey.Id;
            }
            else
            {
                // On failure the previous Survey stays on screen and the response message appears
                // in a snackbar.
                Snackbar.Add("Error loading: " + response.Message, Severity.Error);
            }

            StateHasChanged();
        }
        catch(Exception ex)
        {
            // Exceptions are reported in a snackbar and not rethrown, so the caller goes on as if
            // the load finished.
            Snackbar.Add("Error loading: " + ex.Message, Severity.Error);
        }
    }
    /// <summary>
    /// Loads a specific question by id for follow-ups. It leaves _SurveyId and
    /// hasNoMoreSurveysToday unchanged, and success with null data is reported as an error.
    /// </summary>
    private async Task LoadQuestion(int questionId)
    {
        try
        {
            inputTypes.Clear();
            var response = await ApiService.GetQuestion(questionId, cultureCode);

            if (response.Success && response.Data != null)
            {
                Survey = response.Data;
            }
            else
            {
                Snackbar.Add("Error loading: " + response.Message, Severity.Error);
            }

            StateHasChanged();
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error loading: " + ex.Message, Severity.Error);
        }
    }
    private async Task SaveAnswer(int optionId, int? rating = null, string? freeText = null)
    {
        // Reads the id again when the first-render load has not stored one yet.
        if(string.IsNullOrEmpty(_UserId))
        {
            _UserId = await LocalStorageService.GetDeviceIdAsync();
        }
        // Rating and FreeText are null unless the caller passes them; AnsweredAt uses the device's
        // local time.
        var answer = new Models.AnswerModel
        {
            AnsweredAt = DateTime.Now,
            OptionId = optionId,
            QuestionId = Survey.Id,
            Rating = rating,
            FreeText = freeText,
            UserId = _UserId
        };

        try
        {
            var response = await ApiService.SaveAnswer(answer);

            if (!response.Success)
            {
                Snackbar.Add("Error saving answer: " + response.Message, Severity.Error);
            }

            // Only a successful save clears the text box.
            if (response.Success)
                FreeText = "";

            // The parent is notified after any completed request, including one where Success is
            // false; it is not notified when an exception is thrown.
            await OnAnswerSaved.InvokeAsync();
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error saving answer: " + ex.Message, Severity.Error);
        }
    }
    /// <summary>
    /// Handles the YesNo, scale, frequency and OpenText submit buttons. It saves the choice first,
    /// then picks the next question from the chosen option's follow-up id.
    /// </summary>
    private async void OnOptionSelected(Models.OptionModel option, string? freeText = null)
    {

        // An empty string becomes null, so plain button answers and empty text both send no
        // FreeText.
        if (string.IsNullOrEmpty(freeText))
            freeText = null;

        await SaveAnswer(option.Id, null, freeText);

        if (Survey.Options != null && Survey.Options.Count > 0)
        {
            // Single looks the option up again by id in Survey.Options and requires exactly one
            // match. Example: an option whose FollowUpQuestionId is 42 leads to LoadQuestion(42).
            followUpId = Survey.Options.Single(o => o.Id == option.Id).FollowUpQuestionId;

            if (followUpId.HasValue)
                followUpId = Survey.Options.Single(o => o.Id == option.Id).FollowUpQuestionId;

            if (!followUpId.HasValue)
            {
                await LoadRandomQuestion();
            }
            else
            {
                await LoadQuestion((int)followUpId);
            }
        }
        else
        {
            // A question without options has no follow-up to read, so the next question comes from
            // the random loader.
            followUpId = null;

            await LoadRandomQuestion();
        }
    }

    private async Task OnMultipleChoiceChanged(bool isChecked, Models.OptionModel option)
    {
        if (isChecked)
        {
            selectedOptions.Add(option.Id);
        }
        else
        {
            selectedOptions.Remove(option.Id);
        }
    }
    /// <summary>
    /// Saves each checked option as its own answer in the order the boxes were ticked. If several
    /// have follow-ups, followUpId is overwritten each time, so the last one wins. Example: ticking
    /// option 3 (follow-up 10) and then option 5 (follow-up 12) saves both and loads question 12.
    /// </summary>
    private async Task SaveMultipleChoice()
    {
        bool addFollowupquestion = false;

        foreach (var optionId in selectedOptions)
        {
            if (Survey.Options != null && Survey.Options.Count > 0)
            {
                // Single requires every selected id to appear exactly once among the current
                // options.
                var optionFollowUpId = Survey.Options.Single(o => o.Id == optionId).FollowUpQuestionId;

                if (optionFollowUpId.HasValue)
                {
                    followUpId = Survey.Options.Single(o => o.Id == optionId).FollowUpQuestionId;

                    if (followUpId != null && followUpId.HasValue)
                        addFollowupquestion = true;
                }
            }

            await SaveAnswer(optionId);
        }

        // Survey is replaced and the form re-rendered before the next load, so the answered
        // question disappears; clearing the selection leaves the next question's boxes unticked.
        Survey = new();
        selectedOptions.Clear();
        // InvokeAsync runs the re-render on the renderer's synchronization context.
        await InvokeAsync(() => StateHasChanged());

        if (addFollowupquestion && followUpId.HasValue)
            await LoadQuestion((int)followUpId);
        else
        {
            followUpId = null;
            await LoadRandomQuestion();
        }
    }
    /// <summary>
    /// An index above 2 adds white text for the two darkest colours. Example: index 0 gives
    /// "background-color: #CAD2C5;", and index 5 wraps to 0 but still gets white text. An unknown
    /// style returns only the text-colour part, which may be empty.
    /// </summary>
    private string GetButtonStyle(int index, string style = "likert")
    {
        var baseStyle = "";
        if(index > 2)
            baseStyle = "color: white;";
        switch (style)
        {
            
            case "frequency":
                return $"{baseStyle}background-color: {frequencyColors[index % frequencyColors.Length]};";
            case "likert":
                return $"{baseStyle}background-color: {likertColors[index % likertColors.Length]};";
            default:
                return $"{baseStyle}";
        }


    }
    /// <summary>
    /// Reads the current selection so each checkbox renders ticked or unticked.
    /// </summary>
    private bool IsOptionSelected(int optionId) => selectedOptions.Contains(optionId);

    /// <summary>
    /// Each rating is saved at once with the option id and the rating value. Once as many ratings
    /// have been given as there are options, the next question loads. Example: with three options,
    /// the ratings 4, 2 and 5 trigger the load on the third. Changing one option's rating twice
    /// also counts twice.
    /// </summary>
    private async void RatingChanged(int rating, Models.OptionModel option)
    {
        ratings.Add(rating);
        await SaveAnswer(option.Id, rating);
        if(Survey.Options.Count == ratings.Count)
        {
            await LoadRandomQuestion();
            // Cleared only after the next question has been requested, so the count starts again
            // from zero for the new question.
            ratings.Clear();
        }

        StateHasChanged();
    }

}
