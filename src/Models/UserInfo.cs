/*
 * Pairs a user id with an email; both must be set when the object is created.
 */
namespace Jalraro.Shared.Models
{
    public class UserInfo
    {
        public required string UserId { get; set; }
        public required string Email { get; set; }
    }
}
