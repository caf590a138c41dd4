using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Torritix.D3.Core.Models;

namespace Torritix.D3.Repository
{
    /// <summary>
    /// Synchronous and asynchronous access to the local database file named by DbName. Create,
    /// check and table initialization are synchronous; delete is asynchronous. The database should
    /// exist and its tables be initialized before entity calls are made, since the creation and
    /// initialization members are separate from them.
    /// </summary>
    public interface IClientDataRepository
    {
        /// <summary>
        /// Get or Set the Database Name eg. D3.db
        /// </summary>
        string DbName { get; set; }

        /// <summary>
        /// Create database if does not exists. Synchronous.
        /// </summary>
        bool CreateDatabaseIfNotExist();

        /// <summary>
        /// Checks for database if does not exists. Synchronous.
        /// </summary>
        bool DatabaseExists();

        /// <summary>
        /// Checks for database initialization status. Initialized will be true once database tables get created. Synchronous.
        /// </summary>
        bool IsDatabaseInitialized();

        /// <summary>
        /// Deletes database if exists. Asynchronous.
        /// </summary>
        /// <param name="counter">Tries N times to delete database.</param>
        Task<bool> DeleteDatabase(int counter = 0);

        /// <summary>
        /// Initialize/Create database tables. Synchronous.
        /// </summary>
        void InitializeDatabaseTables();

        /// <summary>
        /// Synchronously insert entity in database.
        /// </summary>
        /// <typeparam name="T">Entity of type of Entity.</typeparam>
        /// <param name="entity">Database entity; model used to insert; derived from Entity class.</param>
        void Insert<T>(T entity) where T : Entity;

        /// <summary>
        /// Asynchronously insert entity in database.
        /// </summary>
        /// <typeparam name="T">Entity of type of Entity.</typeparam>
        /// <param name="entity">Database entity; model used to insert; derived from Entity class.</param>
        Task<T> InsertAsync<T>(T entity) where T : Entity;

        /// <summary>
        /// Synchronously modify entity in database.
        /// </summary>
        /// <typeparam name="T">Entity of type of Entity.</typeparam>
        /// <param name="entity">Database entity; model used to update; derived from Entity class.</param>
        T Update<T>(T entity) where T : Entity;

        /// <summary>
        /// Asynchronously modify entity in database.
        /// </summary>
        /// <typeparam name="T">Entity of type of Entity.</typeparam>
        /// <param name="entity">Database entity; model used to update; derived from Entity class.</param>
        Task<T> UpdateAsync<T>(T entity) where T : Entity;

        /// <summary>
        /// Synchronously delete entity from database.
        /// </summary>
        /// <typeparam name="T">Entity of type of Entity.</typeparam>
        /// <param name="entity">Database entity; model used to delete; derived from Entity class.</param>
        void Delete<T>(T entity) where T : Entity;

        /// <summary>
        /// Delete entity from database.
        /// </summary>
        /// <typeparam name="T">Entity of type of Entity.</typeparam>
        /// <param name="entity">Database entity; model used to delete; derived from Entity class.</param>
        void DeleteAsync<T>(T entity) where T : Entity;

        /// <summary>
        /// Get all entities from database.
        /// </summary>
        /// <typeparam name="T">Entity of type of Entity.</typeparam>
        IEnumerable<T> Select<T>() where T : Entity;

        /// <summary>
        /// Get all entities from database. Asynchronously.
        /// </summary>
        /// <typeparam name="T">Entity of type of Entity.</typeparam>
        Task<IEnumerable<T>> SelectAsync<T>() where T : Entity;

        /// <summary>
        /// Get all items from database. Asynchronously.
        /// </summary>
        /// <typeparam name="T">Database entity derived from Entity class.</typeparam>
        Task<List<T>> Get<T>() where T : Entity;

        /// <summary>
        /// Get one item from database. Asynchronously.
        /// </summary>
        /// <typeparam name="T">Database entity derived from Entity class.</typeparam>
        /// <param name="predicate">Lambda expression like: x => x.Id == item.Id</param>
        Task<T> Get<T>(Expression<System.Func<T, bool>> predicate) where T : Entity;

        /// <summary>
        /// Get one item from database by Id. Synchronously.
        /// </summary>
        /// <typeparam name="T">Database entity derived from Entity class.</typeparam>
        T GetById<T>(long id) where T : Entity;

        /// <summary>
        /// Get matching items from database. Synchronously.
        /// </summary>
        /// <typeparam name="T">Database entity derived from Entity class.</typeparam>
        /// <param name="predicate">Lambda expression like: x => x.Id == item.Id</param>
        IEnumerable<T> Where<T>(Expression<System.Func<T, bool>> predicate) where T : Entity;

        /// <summary>
        /// Asynchronous counterpart of Where, returning all entities matching the predicate.
        /// </summary>
        Task<IEnumerable<T>> WhereAsync<T>(Expression<System.Func<T, bool>> predicate) where T : Entity;

        /// <summary>
        /// Like Where, but each include expression names a navigation property to load along with
        /// the matching entities. An empty includes array loads no related data.
        /// </summary>
        IEnumerable<T> WhereIncludes<T>(Expression<System.Func<T, bool>> predicate, params Expression<System.Func<T, object>>[] includes) where T : Entity;

        /// <summary>
        /// Asynchronous form of WhereIncludes; it returns a materialized list rather than a lazily
        /// evaluated sequence.
        /// </summary>
        Task<List<T>> WhereIncludesAsync<T>(Expression<System.Func<T, bool>> predicate, params Expression<System.Func<T, object>>[] includes) where T : Entity;

        /// <summary>
        /// Returns all entities of the type along with the related properties named by the include
        /// expressions.
        /// </summary>
        IEnumerable<T> SelectIncludes<T>(params Expression<System.Func<T, object>>[] includes) where T : Entity;

        /// <summary>
        /// Asynchronous form of SelectIncludes, returning a materialized list.
        /// </summary>
        Task<List<T>> SelectIncludesAsync<T>(params Expression<System.Func<T, object>>[] includes) where T : Entity;
    }
}
