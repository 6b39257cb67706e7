/*
 * Carries the PostgreSQL connection string that GenericRepository hands to Npgsql.
 */
namespace Jalraro.Shared.Models
{
    public class ConfigurationModel
    {
        public required string ConnectionString { get; set; }
    }
}
