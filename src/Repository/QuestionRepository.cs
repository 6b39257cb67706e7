/*
 * Reads survey questions with their answer options and returns them translated for a culture code.
 * Each public method loads one question row as a SurveyModel, fills Options with a second query on
 * the same connection, then passes the result through localizeText, which overwrites base text
 * with the matching translated column when that is non-empty. Two methods fall back to the options
 * with ids 1 and 2 when a question has no linked options; GetQuestion does not.
 */
using Dapper;
using Jalraro.Shared.Models;
using System.Data;
using System.Reflection;
using static Dapper.SqlMapper;

namespace Jalraro.Shared.Repository
{
    public class QuestionRepository : GenericRepository<QuestionModel>
    {
        public QuestionRepository(ConfigurationModel configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Picks one random non-follow-up question the user has no answer for on the current date;
        /// returns null once every such question has been answered today.
        /// </summary>
        public async Task<SurveyModel?> GetUnansweredSurveyQuestionForToday(string cultureCode, string userId)
        {
            // NOT LIKE without wildcards acts as an exact inequality, and rows with a NULL
            // category drop out because the comparison is unknown. The day boundary comes from the
            // database's CURRENT_DATE, not the application's clock.
            SurveyModel  question = await _connection.QuerySingleOrDefaultAsync<SurveyModel>(
                @"
        SELECT *
        FROM question q
        WHERE category NOT LIKE 'Follow-Up'
          AND NOT EXISTS (
              SELECT 1
              FROM answer a
              WHERE a.questionid = q.id
                AND a.userid = @UserId
                AND a.answeredat::date = CURRENT_DATE
          )
        ORDER BY RANDOM()
        LIMIT 1;",new {UserId = userId});

            // QuerySingleOrDefaultAsync gives null when no row qualifies, so the option query is
            // skipped.
            if (question == null)
            {
                return null;
            }
            // Linked options come from question_options; only when the question has no links does
            // the second UNION ALL branch add options 1 and 2. UNION ALL takes column names from
            // the first branch and matches the rest by position. The followupquestionid alias lets
            // Dapper fill FollowUpQuestionId, and questionid has no matching property, so it is
            // ignored.
            question.Options = (
                await _connection.QueryAsync<OptionModel>( 
                    @"
        WITH QuestionOptionFallback AS (
            SELECT
                qo.questionid,
                o.id,
                o.value,
                o.value_zh,
                o.value_es,
                o.value_tr,
                o.value_de,
                o.value_no,
                qo.inputtypeid,
                qo.followup_question_id as followupquestionid
            FROM
                question_options qo
            JOIN
                option o ON qo.optionid = o.id
            WHERE
                qo.questionid = @QuestionId
            UNION ALL
            SELECT
                @QuestionId AS questionid,
                o.id AS optionid,
                o.value,
                o.value_zh,
                o.value_es,
                o.value_tr,
                o.value_de,
                o.value_no,
                NULL AS followupquestionid,
                NULL AS inputtypeid
            FROM
                option o
            WHERE
                o.id IN (1, 2)
                AND NOT EXISTS (
                    SELECT 1
                    FROM question_options qo
                    WHERE qo.questionid = @QuestionId
                )
        )
        SELECT
            questionid,
            id,
            value,
            value_zh,
            value_es,
            value_tr,
            value_de,
            value_no,
            followupquestionid,
            inputtypeid
        FROM
            QuestionOptionFallback;",
                new { QuestionId = question.Id })).ToList();

            // Must follow the options load, because localization also rewrites each option's
            // Value.
            question = localizeText(question, cultureCode);
            return question;
        }

        /// <summary>
        /// Same option loading and fallback as above, but with no per-user filter; QuerySingleAsync
        /// throws when no non-follow-up question exists instead of returning null.
        /// </summary>
        public async Task<SurveyModel?> GetRandomSurveyQuestion(string cultureCode)
        {
            SurveyModel question = await _connection.QuerySingleAsync<SurveyModel>("Select * from Question where category not like 'Follow-Up' order by RANDOM() LIMIT 1;");
            question.Options = (
                await _connection.QueryAsync<OptionModel>(
                    @"
            WITH QuestionOptionFallback AS (
                SELECT
                    qo.questionid,
                    o.id,
                    o.value,
                    o.value_zh,
                    o.value_es,
                    o.value_tr,
                    o.value_de,
                    o.value_no,
                    qo.inputtypeid,
                    qo.followup_question_id as followupquestionid
                FROM
                    question_options qo
                JOIN
                    option o
                ON
                    qo.optionid = o.id
                WHERE
                    qo.questionid = @QuestionId
                UNION ALL
                SELECT
                    @QuestionId AS questionid,
                    o.id AS optionid,
                    o.value,
                    o.value_zh,
                    o.value_es,
                    o.value_tr,
                    o.value_de,
                    o.value_no,
                    NULL AS followupquestionid,
                    NULL AS inputtypeid -- Default input type for fallback options
                FROM
                    option o
                WHERE
                    o.id IN (1, 2) -- Default options
                    AND NOT EXISTS (
                        SELECT 1
                        FROM question_options qo
                        WHERE qo.questionid = @QuestionId
                    )
            )
            SELECT
                questionid,
                id,
                value,
                value_zh,
                value_es,
                value_tr,
                value_de,
                value_no,
                followupquestionid,
                inputtypeid
            FROM
                QuestionOptionFallback;            

            ",
                new { QuestionId = question.Id })).ToList();
            question = localizeText(question,cultureCode);
            return question;
        }
        /// <summary>
        /// Loads any question by id, follow-up ones included; an unknown id makes QuerySingleAsync
        /// throw. Only linked options are read, so a question without question_options rows gets an
        /// empty Options list.
        /// </summary>
        public async Task<SurveyModel?> GetQuestion(int id, string cultureCode)
        {
            SurveyModel question = await _connection.QuerySingleAsync<SurveyModel>("Select * from Question where id = @Id",new {Id = id});
            question.Options = (
                await _connection.QueryAsync<OptionModel>(
                    @"
                SELECT
                    qo.questionid,
                    o.id,
                    o.value,
                    o.value_zh,
                    o.value_es,
                    o.value_tr,
                    o.value_de,
                    o.value_no,
                    qo.inputtypeid,
                    qo.followup_question_id as followupquestionid
                FROM
                    question_options qo
                JOIN
                    option o
                ON
                    qo.optionid = o.id
                WHERE
                    qo.questionid = @QuestionId
            ",
                new { QuestionId = question.Id })).ToList();

            question = localizeText(question, cultureCode);
            return question;
        }

        /// <summary>
        /// Mutates and returns the same instance. Example: "es" reads Category_es, Question_es and
        /// each option's Value_es, copying each non-empty one over Category, Question and Value. A
        /// code with no matching property, such as "en", or different casing such as "ES", finds
        /// nothing and keeps the base text.
        /// </summary>
        private SurveyModel localizeText(SurveyModel question, string cultureCode)
        {
            // Construct the property name dynamically
            string propertyName = "Category_" + cultureCode;

            // Use reflection to get the property
            PropertyInfo property = typeof(SurveyModel).GetProperty(propertyName);

            // Check if the property exists
            if (property != null)
            {
                // Access the property dynamically
                string localizedCategory = property.GetValue(question) as string;
                if (!string.IsNullOrEmpty(localizedCategory))
                {
                    question.Category = localizedCategory;
                }
            }
            // Construct the property name dynamically
            propertyName = "Question_" + cultureCode;
            // Use reflection to get the property
            property = typeof(SurveyModel).GetProperty(propertyName);
            // Check if the property exists
            if (property != null)
            {
                // Access the property dynamically
                string localizedQuestion = property.GetValue(question) as string;
                if (!string.IsNullOrEmpty(localizedQuestion))
                {
                    question.Question = localizedQuestion;
                }
            }
            foreach (var option in question.Options)
            {
                // Use reflection to get the property
                PropertyInfo propertyInfo = option.GetType().GetProperty("Value_"+cultureCode);
                // Check if the property exists
                if (propertyInfo != null)
                {
                    // Access the property dynamically
                    string propertyValue = propertyInfo.GetValue(option) as string;
                    if (!string.IsNullOrEmpty(propertyValue))
                    {
                        option.Value = propertyValue!;
                    }
                }
            }
            return question;
        }
    }
}
