/*
 * Builds PostgreSQL CRUD statements for any mapped class by reflection and runs them through
 * Dapper on one Npgsql connection per repository. The table name comes from [Table], column names
 * from [Column] with the property name as fallback, and the key from the first [Key] property;
 * parameters are property names prefixed with @, so Dapper binds them from the entity. Each of the
 * seven query methods catches any exception and reports it as false, 0 or null instead of
 * throwing.
 */
using Dapper;
using Jalraro.Shared.Models;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;
using System.Text;

namespace Jalraro.Shared.Repository
{
    public class GenericRepository<T> : IGenericRepository<T> where T : class
    {
        public readonly ConfigurationModel _configuration;
        /// <summary>
        /// Public and mutable, so subclasses such as QuestionRepository run their own queries
        /// through it.
        /// </summary>
        public IDbConnection _connection;
        public GenericRepository(ConfigurationModel configuration)
        {
            _configuration = configuration;
            // The connection is only constructed here, not opened; Dapper opens a closed
            // connection for each call and closes it afterwards.
            _connection = new Npgsql.NpgsqlConnection(_configuration.ConnectionString);
        }

        /// <summary>
        /// Inserts every non-[Key] property; true only when at least one row was affected, false
        /// when the statement throws.
        /// </summary>
        public async Task<bool> Add(T entity)
        {
            int rowsEffected = 0;
            try
            {
                string tableName = GetTableName();
                string columns = GetColumns(true);
                string values = GetPropertyNames(true);
                // Example for OptionModel, which has [Table("option")] and no [Key]: INSERT INTO
                // option (Id, Value, Value_zh, ...) VALUES (@Id, @Value, @Value_zh, ...), so Id is
                // written too.
                string sql = $"INSERT INTO {tableName} ({columns}) VALUES ({values})";

                //Insert into * Values
                rowsEffected = await _connection.ExecuteAsync(sql, entity);
            }
            catch (Exception)
            {
            }
            return rowsEffected > 0;
        }
        /// <summary>
        /// Dapper runs the statement once per list element and sums the affected counts, so three
        /// inserted entities yield 3 and an empty list yields 0. If an element throws, the result
        /// is 0 even though earlier rows may already be written.
        /// </summary>
        public async Task<int> Add(List<T> entities)
        {
            int rowsEffected = 0;
            try
            {
                string tableName = GetTableName();
                string columns = GetColumns(true);
                string values = GetPropertyNames(true); 
                string sql = $"INSERT INTO {tableName} ({columns}) VALUES ({values})";

                //Insert into * Values
                rowsEffected = await _connection.ExecuteAsync(sql, entities);
            }
            catch (Exception)
            {
            }
            return rowsEffected;
        }
        /// <summary>
        /// Only the entity's key value matters, as the WHERE compares the key column with the key
        /// property. T must have a [Key] property; otherwise the statement cannot be built validly,
        /// throws, and false is returned.
        /// </summary>
        public async Task<bool> Delete(T entity)
        {
            int rowsEffected = 0;
            try
            {
                string tableName = GetTableName();
                string keyName = GetKeyColumnName();
                string keyProperty = GetKeyPropertyName();
                string sql = $"DELETE FROM {tableName} WHERE {keyName} = @{keyProperty}";

                //Delete from * where Id = 1
                rowsEffected = await _connection.ExecuteAsync(sql, entity);
            }
            catch (Exception)
            {
            }
            return rowsEffected > 0;
        }
        /// <summary>
        /// An empty table gives an empty sequence; null comes back only when the query throws.
        /// </summary>
        public async Task<IEnumerable<T>> GetAll()
        {
            IEnumerable<T> result = null!;
            try
            {
                string tableName = GetTableName();
                string sql = "SELECT * FROM " + tableName;
                result = await _connection.QueryAsync<T>(sql);
            }
            catch (Exception)
            {
            }
            return result!;
        }

        /// <summary>
        /// The int is written straight into the SQL text, e.g. Id 5 on a type keyed by column id
        /// gives SELECT * FROM t WHERE id = 5; no match yields null.
        /// </summary>
        public async Task<T> GetById(int Id)
        {
            IEnumerable<T> result = null!;
            try
            {
                string tableName = GetTableName();
                string keyName = GetKeyColumnName();
                string sql = $"SELECT * FROM {tableName} WHERE {keyName} = {Id}";
                result = await _connection.QueryAsync<T>(sql);
            }
            catch (Exception)
            {
            }
            // Null, like GetAll, when the query throws.
            return result?.FirstOrDefault()!;
        }
        /// <summary>
        /// Overwrites every non-key column from the entity on the row matching its key; true only
        /// when a row was changed, so an unknown key gives false.
        /// </summary>
        public async Task<bool> Update(T entity)
        {
            int rowsEffected = 0;
            try
            {
                string tableName = GetTableName();
                string keyName = GetKeyColumnName();
                string keyProperty = GetKeyPropertyName();
                StringBuilder sb = new StringBuilder();
                sb.Append($"UPDATE {tableName} SET ");
                // Example for a type with [Key] Id and a Name property tagged [Column("name")]:
                // the loop appends "name = @Name,", the trailing comma is then cut, and " WHERE Id
                // = @Id" is added.
                foreach (var prop in GetProperties(true))
                {
                    var attribute = prop.GetCustomAttribute<ColumnAttribute>();
                    string propName = prop.Name;
                    string columnName = attribute?.Name ?? propName;
                    sb.Append($"{columnName} = @{propName},");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.Append($" WHERE {keyName} = @{keyProperty}");
                rowsEffected = await _connection.ExecuteAsync(sb.ToString(), entity);
            }
            catch (Exception)
            {
            }
            return rowsEffected > 0;
        }
        /// <summary>
        /// Inserts with the key included; if the key already exists, PostgreSQL instead updates
        /// every non-key column with the new values, so true is returned for either outcome.
        /// </summary>
        public async Task<bool> Upsert(T entity)
        {
            int rowsEffected = 0;
            try
            {

                string tableName = GetTableName();
                // The key is written too, so a row whose key already exists conflicts and is updated.
                string columns = GetColumns();
                string values = GetPropertyNames();
                string keyName = GetKeyColumnName();
                string keyProperty = GetKeyPropertyName();
                StringBuilder sb = new StringBuilder();
                sb.Append($"INSERT INTO {tableName} ({columns}) VALUES ({values}) ");
                // ON CONFLICT needs a unique index or constraint on the key column; EXCLUDED
                // refers to the row that failed to insert.
                sb.Append($"ON CONFLICT ({keyName}) DO UPDATE SET ");
                foreach (var prop in GetProperties(true))
                {
                    var attribute = prop.GetCustomAttribute<ColumnAttribute>();
                    string propName = prop.Name;
                    string columnName = attribute?.Name ?? propName;
                    sb.Append($"{columnName} = EXCLUDED.{columnName},");
                }
                sb.Remove(sb.Length - 1, 1);
                rowsEffected = await _connection.ExecuteAsync(sb.ToString(), entity);
            }
            catch (Exception)
            {
            }
            return rowsEffected > 0;
        }

        /// <summary>
        /// A class with [Table("option")] maps to option; a class without the attribute uses its
        /// bare type name.
        /// </summary>
        private string GetTableName()
        {
            var type = typeof(T);

            // Get the TableAttribute if it exists
            var tableAttribute = type.GetCustomAttribute<TableAttribute>();

            // If TableAttribute is found, return its value; otherwise, return the type name
            return tableAttribute != null ? tableAttribute.Name : type.Name;
        }
        /// <summary>
        /// Returns the first [Key] property's column, taken from its [Column] name when present or
        /// else the property name; null when T has no [Key]. Delete, Update, Upsert and GetById all
        /// depend on it.
        /// </summary>
        public static string? GetKeyColumnName()
        {
            // needed for update query
            // Iterate through properties to find the one with the first [Key]
            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                // Check if the property has the [Key] attribute
                var keyAttributes = prop.GetCustomAttributes(typeof(KeyAttribute), true);
                if (keyAttributes != null && keyAttributes.Length > 0)
                {
                    // Get the ColumnAttribute name if it exists
                    var columnAttributes = prop.GetCustomAttributes(typeof(ColumnAttribute), true);
                    if (columnAttributes != null && columnAttributes.Length > 0)
                    {
                        // Return the custom column name
                        ColumnAttribute columnAttribute = (ColumnAttribute)columnAttributes[0];
                        return columnAttribute.Name;
                    }
                    else
                    {
                        // Return the property name if no ColumnAttribute is present
                        return prop.Name;
                    }
                }
            }
            return null; // Return null if no [Key] attribute is found
        }

        private string GetColumns(bool excludeKey = false)
        {
            var type = typeof(T);
            return string.Join(", ", type.GetProperties()
                .Where(p => !excludeKey || !p.IsDefined(typeof(KeyAttribute)))
                .Select(p =>
                {
                    var columnAttribute = p.GetCustomAttribute<ColumnAttribute>();
                    return columnAttribute == null ? p.Name : columnAttribute.Name;
                }));
        }
        /// <summary>
        /// Placeholders use property names, not column names, because Dapper binds each one from
        /// the entity property of that name.
        /// </summary>
        protected string GetPropertyNames(bool excludeKey = false)
        {
            var props = typeof(T).GetProperties()
                .Where(p => !excludeKey || p.GetCustomAttribute<KeyAttribute>() == null);

            return string.Join(", ", props.Select(p => "@" + p.Name));
        }
        /// <summary>
        /// Update and Upsert build their SET clauses from this, in the same order as GetColumns.
        /// </summary>
        protected IEnumerable<PropertyInfo> GetProperties(bool excludeKey = false)
        {
            return typeof(T).GetProperties()
                .Where(p => !excludeKey || p.GetCustomAttribute<KeyAttribute>() == null);
        }

        protected string? GetKeyPropertyName()
        {
            var keyProps = typeof(T).GetProperties()
                .Where(p => p.GetCustomAttribute<KeyAttribute>() != null);
            return keyProps.Any() ? keyProps.FirstOrDefault()!.Name : null;
        }
    }
}
