/*
 * GenericRepository bound to OptionModel, so its inherited CRUD methods work on the option table;
 * no queries of its own are added.
 */
using Jalraro.Shared.Models;

namespace Jalraro.Shared.Repository
{
    public class OptionRepository : GenericRepository<OptionModel>
    {
        public OptionRepository(ConfigurationModel configuration) : base(configuration)
        {
        }


    }
}
