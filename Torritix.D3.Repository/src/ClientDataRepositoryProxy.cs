using Torritix.D3.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.D3.Repository
{
	/// <summary>
	/// Base for repository front ends that reach the local database asynchronously. Every data
	/// operation is abstract, so each subclass decides how calls are carried out and what failure
	/// returns. Instances are disposable so subclasses can release held resources.
	/// </summary>
	public abstract class ClientDataRepositoryProxy : IDisposable
	{
		/// <summary>
		/// Returns A list of all items from the database corresponding to Type specified in T.
		/// </summary>
		/// <typeparam name="T">Type of the entity</typeparam>
		/// <param name="includeDeleted">Returns item which are marked as deleted also</param>
		/// <returns>All items</returns>
		public abstract Task<List<T>> SelectAll<T>(bool includeDeleted = false)
			where T : Entity;

		/// <summary>
		/// Get a single item from db in corresponding to a T type and id
		/// </summary>
		/// <typeparam name="T">Type of the entity</typeparam>
		/// <param name="id">Entity id</param>
		/// <returns>the entity with matching id</returns>
		public abstract Task<T> Select<T>(int id) where T : Entity;
		/// <summary>
		/// Insert an entity in the db
		/// </summary>
		/// <typeparam name="T">Type of the entity</typeparam>
		/// <param name="entity">Entity instance to be inserted in db</param>
		/// <returns>the inserted item or null if failed</returns>
		public abstract Task<T> Insert<T>(T entity) where T : Entity;

		/// <summary>
		/// Update the entity values in the database
		/// </summary>
		/// <typeparam name="T">Type of the entity</typeparam>
		/// <param name="entity">Updated model which will be saved to db</param>
		/// <returns>updated entity or null if failed</returns>
		public abstract Task<T> Update<T>(T entity) where T : Entity;
		/// <summary>
		/// Deletes an item from database
		/// </summary>
		/// <typeparam name="T">Type of the entity</typeparam>
		/// <param name="entity">Item reference to be deleted in database</param>
		/// <returns>true if success, false if fail</returns>
		public abstract Task<bool> Delete<T>(T entity) where T : Entity;

		/// <summary>
		/// Removes an item from the local database
		/// </summary>
		/// <typeparam name="T">Type of the entity</typeparam>
		/// <param name="entity">Item from local database</param>
		/// <returns>true if successful and false if unsuccessful</returns>
		public abstract Task<bool> HardDelete<T>(T entity) where T : Entity;

		/// <summary>
		/// Get a list of table names for the local database
		/// </summary>
		/// <returns>Returns a list of table names for the local database</returns>
		public abstract Task<IEnumerable<string>> GetTableNames();
		/// <summary>
		/// Returns A list of all items from the database corresponding to the type of the given object.
		/// </summary>
		/// <param name="entity">C Sharp Type Object passed to the underlying client lite database</param>
		/// <param name="includeDeleted">Returns item which are marked as deleted also</param>
		/// <returns>All items</returns>
		public abstract Task<List<object>> SelectAll(object entity, bool includeDeleted = true);

		/// <summary>
		/// Ckecks whether datbase file exists
		/// </summary>
		/// <returns>true if found, false otherwise</returns>
		public abstract Task<bool> DatabaseExists();

		/// <summary>
		/// Deletes the existing database file
		/// </summary>
		/// <returns>true if deleted successfully false, otherwise</returns>
		public abstract Task<bool> DeleteDatabase();
		/// <summary>
		/// Creates database if not exist already
		/// </summary>
		/// <returns>true if created else false</returns>
		public abstract Task<bool> CreateDatabaseIfNotExist();

		/// <summary>
		/// Drops all tables and recreates them
		/// </summary>
		/// <returns>true if successfull else false</returns>
		public abstract Task<bool> DropRecreateDatabase();

		/// <summary>
		/// Does nothing itself; subclasses do any connection or store setup of their own.
		/// </summary>
		protected ClientDataRepositoryProxy()
		{
		}

		/// <summary>
		/// The name argument is accepted but not stored or used here, so a subclass that needs it
		/// must keep it itself.
		/// </summary>
		protected ClientDataRepositoryProxy(string name)
		{
		}

		/// <summary>
		/// Standard dispose pattern: cleanup goes through the virtual overload, and finalization is
		/// suppressed so a subclass finalizer will not run again after an explicit dispose.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empty here; overrides should release managed resources only when disposing is true and
		/// stay safe to call more than once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
