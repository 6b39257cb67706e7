/*
 * Computes answer statistics with Dapper over the answer, question and option tables. The
 * statistics are rolling seven-day counts, week-over-week percentage change, a user's rank among
 * all users, the busiest days and months, and per-category and top-option counts. The category and
 * option queries fetch every language column. SetLocalizedProperty then copies the column matching
 * the culture code into the base property by reflection.
 */
using System.Reflection;

using Dapper;

using Jalraro.Shared.Models;

namespace Jalraro.Shared.Repository;
public class AnswerRepository(ConfigurationModel configuration) : GenericRepository<AnswerModel>(configuration)
{
    public async Task<int> GetNumberOfAnswersLastWeek()
    {
        // BETWEEN includes both ends, so the window runs from exactly seven days ago up to now.
        return await _connection.QuerySingleAsync<int>("Select Count(*) FROM answer WHERE answeredat BETWEEN @From AND @To",
            new { From = DateTime.Now.AddDays(-7), To = DateTime.Now });
    }
    public async Task<int> GetYourNumberOfAnswersLastWeek(string userId)
    {
        return await _connection.QuerySingleAsync<int>(
            "Select Count(*) FROM answer WHERE userid = @userId AND answeredat BETWEEN @From AND @To",
            new { userId, From = DateTime.Now.AddDays(-7), To = DateTime.Now });
    }
    /// <summary>
    /// Compares the last seven days with the seven days before them. The earlier window runs from
    /// 14 to 7 days ago, and each bound comes from its own DateTime.Now call.
    /// </summary>
    public async Task<int> GetNumberOfAnswersChange()
    {
        int countLast7 = await _connection.QuerySingleAsync<int>(
            "Select Count(*) FROM answer WHERE answeredat BETWEEN @From AND @To",
            new { From = DateTime.Now.AddDays(-7), To = DateTime.Now });
        int count = await _connection.QuerySingleAsync<int>(
            "Select Count(*) FROM answer WHERE answeredat BETWEEN @From AND @To",
            new { From = DateTime.Now.AddDays(-14), To = DateTime.Now.AddDays(-7) });
        // With no answers in the earlier week, 0 is returned instead of dividing by zero.
        if (count == 0)
        {
            return 0;
        }
        // Integer division truncates toward zero: 15 this week against 10 before gives 50, and 7
        // against 10 gives -30.
        return (countLast7 - count) * 100 / count;

    }
	public async Task<int> GetYourNumberOfAnswersChange(string userId)
	{
		int countLast7 = await _connection.QuerySingleAsync<int>(
			"Select Count(*) FROM answer WHERE userid = @userId AND answeredat BETWEEN @From AND @To",
			new { userId , From = DateTime.Now.AddDays(-7), To = DateTime.Now });
		int count = await _connection.QuerySingleAsync<int>(
			"Select Count(*) FROM answer WHERE userid = @userId AND answeredat BETWEEN @From AND @To",
			new { userId , From = DateTime.Now.AddDays(-14), To = DateTime.Now.AddDays(-7) });
		if (count == 0)
		{
			return 0;
		}
		// Same formula as the global version: 4 against 2 gives 100.
		return (countLast7 - count) * 100 / count;
	}
    /// <summary>
    /// PERCENT_RANK orders users by their total answer count, from 0 for the fewest to 1 for the
    /// most. The result is 100*(1-rank), so a rank of 0.75 returns 25. A single-user table gives a
    /// rank of 0 and returns 100.
    /// </summary>
    public async Task<int> YourContributionInPercentOfTotal(string userId)
    {
        double percentRank;
        try
        {
            percentRank = await _connection.QuerySingleAsync<double>(@"
        WITH answer_counts AS (
            SELECT userid, COUNT(*) AS count
            FROM answer
            GROUP BY userid
        ),
        ranked AS (
            SELECT 
                userid,
                count,
                PERCENT_RANK() OVER (ORDER BY count) AS percent_rank
            FROM answer_counts
        )
        SELECT percent_rank
        FROM ranked
        WHERE userid = @userId;
    ", new { userId });
        }
        catch (InvalidOperationException)
        {
            // QuerySingleAsync throws this when no row comes back, which happens when the user has
            // no answers; that case returns 0.
            return 0;
        }
        if (percentRank is 1)
        {
            // Only the user or users with the highest count reach exactly 1, and they get the
            // separate value 1000 instead of 0.
            return 1000;
        }
        return (int)Math.Round(100 * (1 - percentRank));
    }

	public async Task<List<MostAnsweredDays>> GetMostAnsweredDays()
	{
        // Groups answers by calendar date and keeps the two busiest; ties at the cut are resolved
        // by the database.
        string query = @"
            SELECT DATE(answeredat) AS ResponseDate, COUNT(id) AS TotalResponses
            FROM public.answer
            GROUP BY ResponseDate
            ORDER BY TotalResponses DESC
            LIMIT 2;
        ";
		return _connection.Query<MostAnsweredDays>(query).ToList();
	}

	public async Task<List<MostAnsweredMonths>> GetMostAnsweredMonth()
	{
		string query = @"
            SELECT DATE_TRUNC('month', answeredat) AS ResponseMonth, COUNT(id) AS TotalResponses
            FROM public.answer
            GROUP BY ResponseMonth
            ORDER BY TotalResponses DESC
            LIMIT 2;
        ";
		return _connection.Query<MostAnsweredMonths>(query).ToList();
	}

	public async Task<List<AnswerStatisticsByCategory>> GetAnswerStatisticsByCategory(string cultureCode)
	{
		// Percentage uses integer division, so 7 of 30 answers gives 23. The inner join leaves out
		// categories with no answers.
		string query = @"
        SELECT  q.category, 
                q.category_es, 
                q.category_zh,
                q.category_tr,
                q.category_de,
                q.category_no,
                COUNT(a.id) AS TotalAnswers,
                (COUNT(a.id) * 100 / (SELECT COUNT(*) FROM public.answer)) AS Percentage
        FROM public.question q
        JOIN public.answer a ON q.id = a.questionid
        GROUP BY q.category, q.category_es, q.category_zh, q.category_tr, q.category_de, q.category_no
        ORDER BY TotalAnswers DESC;
    ";

		var results = _connection.Query<AnswerStatisticsByCategory>(query).ToList();

		// Manually assign the localized value based on the current culture
		foreach (var result in results)
		{
			SetLocalizedProperty(result, "Category", cultureCode);
		}

		return results;
	}

	public async Task<List<MostChosenOption>> GetMostChosenOptions(string cultureCode)
	{
		// Options with a null or empty value are skipped. Grouping by question id and option id
		// counts the same option text separately under each question.
		string query = @"
        SELECT  q.question, 
                q.question_zh, 
                q.question_es,
                q.question_tr,
                q.question_de,
                q.question_no,
                o.value, 
                o.value_zh, 
                o.value_es, 
                o.value_tr,
                o.value_de,
                o.value_no,
                COUNT(a.id) AS SelectionCount
        FROM public.option o
        JOIN public.answer a ON o.id = a.optionid
        JOIN public.question q ON q.id = a.questionid
        WHERE o.value IS NOT NULL AND o.value <> ''
        GROUP BY q.id, q.question, q.question_zh, q.question_es, q.question_tr, q.question_de, q.question_no, o.id, o.value, o.value_zh, o.value_es, o.value_tr, o.value_de, o.value_no
        ORDER BY SelectionCount DESC
        LIMIT 2;
    ";

		var results = _connection.Query<MostChosenOption>(query).ToList();

		// Manually assign the localized values based on the current culture
		foreach (var result in results)
		{
			SetLocalizedProperty(result, "Question", cultureCode);
			SetLocalizedProperty(result, "Value", cultureCode);
		}

		return results;
	}

// Method to dynamically set the localized property value based on the culture code
private void SetLocalizedProperty<T>(T obj, string basePropertyName, string cultureCode)
{
    // Dynamically construct the property name based on culture (e.g. "Category_es" or "Question_zh")
    string localizedPropertyName = $"{basePropertyName}_{cultureCode}";

    // Get the type of the object
    var objectType = typeof(T);
    // Type.GetProperty matches names case-sensitively, so the model must declare, for example,
    // Category_es exactly. An unknown culture code finds nothing and leaves the base value
    // unchanged.
    var localizedProperty = objectType.GetProperty(localizedPropertyName);

    // If the localized property exists, use it, otherwise fall back to the default property
    if (localizedProperty != null)
    {
        // A property that is not a string also yields null here, so nothing is overwritten.
        var localizedValue = localizedProperty.GetValue(obj) as string;

        // Only update if the localized value is not null or empty
        if (!string.IsNullOrEmpty(localizedValue))
        {
            // Set the base property (e.g. "Category" or "Question") based on the localized value
            typeof(T).GetProperty(basePropertyName)?.SetValue(obj, localizedValue);
        }
    }
}

}
