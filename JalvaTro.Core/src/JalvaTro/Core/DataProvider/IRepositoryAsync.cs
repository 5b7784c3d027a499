/*
 * Declares the generic async CRUD contract that the offline repositories extend. TModel must
 * derive from BaseModel and have a parameterless constructor. Reads work on all records, on a
 * filter, or by id, with or without children; writes insert, update or delete one record or a
 * list.
 */
using GalroVan.Data;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider
{
    public interface IRepositoryAsync<TModel> where TModel : BaseModel, new()
    {
        Task InitializeAsync();

        Task<List<TModel>> GetAsync();

        /// <summary>
        /// predicate is an expression tree and defaults to null.
        /// </summary>
        Task<List<TModel>> GetListAsync(Expression<System.Func<TModel, bool>> predicate = null);

        Task<TModel> GetAsync(int id);

        Task<List<TModel>> GetWithChildrenAsync();

        Task<TModel> GetWithChildrenAsync(int id);

        Task<int> InsertAsync(TModel entity);

        Task<int> InsertAllAsync(List<TModel> entity);

        Task InsertAllWithChildrenAsync(List<TModel> entity);

        Task InsertWithChildrenAsync(TModel entity);

        Task<int> UpdateAsync(TModel entity);

        Task<int> DeleteAsync(TModel entity);

        Task DeleteAllAsync(List<TModel> entity);

        Task DeleteAllAsync();

        /// <summary>
        /// This overload adds a recursive flag to the single-record delete.
        /// </summary>
        Task DeleteAsync(TModel entity, bool recursive);
    }
}
