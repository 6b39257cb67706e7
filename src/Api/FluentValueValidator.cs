/*
 * Validates a single value. The constructor passes a rule builder targeting the whole value to the
 * caller's delegate, and Validation returns the error messages, empty when valid.
 */
using FluentValidation;

namespace Jalraro.Shared.Api;

/// <summary>
/// FluentValidation wrapper for MudForm validation
/// </summary>
/// <typeparam name="T"></typeparam>	
public class FluentValueValidator<T> : AbstractValidator<T>
{
    public FluentValueValidator(Action<IRuleBuilderInitial<T, T>> rule)
    {
        rule(RuleFor(x => x));
    }

    IEnumerable<string> ValidateValue(T arg)
    {
        var result = Validate(arg);
        return result.IsValid
       ? Array.Empty<string>()
       : result.Errors.Select(e => e.ErrorMessage);
    }

    /// <summary>
    /// The private ValidateValue can only be reached through this delegate.
    /// </summary>
    public Func<T, IEnumerable<string>> Validation => ValidateValue;
}
