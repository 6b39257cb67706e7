/*
 * Async CRUD contract for entities keyed by int; writes report success as bool.
 */
namespace Jalraro.Shared.Repository;

public interface IGenericRepository<T>
{
    Task<T> GetById(int id);
    Task<IEnumerable<T>> GetAll();
    Task<bool> Add(T entity);
    Task<bool> Update(T entity);
    Task<bool> Delete(T entity);
    Task<bool> Upsert(T entity);
}
