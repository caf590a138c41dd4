using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Torritix.D3.Core.Models;

namespace Torritix.D3.Repository
{
    /// <summary>
    /// The D3 client database on SQLite: one table per model (its scalar properties are the columns, Id the key).
    /// A model's list of child models is written with it and read back through the includes, joined by the
    /// child's property that the list's [ForeignKey] names; a single model property X is joined by XId.
    /// </summary>
    public class ClientDataRepository : IClientDataRepository
    {
        public string DbName { get; set; }

        public ClientDataRepository(string dbName) => DbName = dbName;

        static IEnumerable<Type> EntityTypes => typeof(Entity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Entity)) && !t.IsAbstract);

        static bool IsScalar(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(decimal);
        }

        static PropertyInfo[] Columns(Type t) => t.GetProperties().Where(p => p.CanWrite && IsScalar(p.PropertyType)).ToArray();

        SqliteConnection Open()
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DbName }.ToString());
            connection.Open();
            return connection;
        }

        public bool DatabaseExists() => File.Exists(DbName);

        public bool CreateDatabaseIfNotExist()
        {
            if (DatabaseExists() && IsDatabaseInitialized())
                return false;
            InitializeDatabaseTables();
            return true;
        }

        public bool IsDatabaseInitialized()
        {
            using var connection = Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $name";
            command.Parameters.AddWithValue("$name", nameof(Plugin));
            return Convert.ToInt64(command.ExecuteScalar()) > 0;
        }

        public async Task<bool> DeleteDatabase(int counter = 0)
        {
            try
            {
                SqliteConnection.ClearAllPools();
                File.Delete(DbName);
                return true;
            }
            catch (IOException) when (counter < 3)
            {
                await Task.Delay(500).ConfigureAwait(false);
                return await DeleteDatabase(counter + 1).ConfigureAwait(false);
            }
        }

        public void InitializeDatabaseTables()
        {
            using var connection = Open();
            foreach (var type in EntityTypes)
            {
                var columns = Columns(type).Where(p => p.Name != nameof(Entity.Id)).Select(p => $"\"{p.Name}\"");
                using var command = connection.CreateCommand();
                command.CommandText = $"CREATE TABLE IF NOT EXISTS \"{type.Name}\" (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT, {string.Join(", ", columns)})";
                command.ExecuteNonQuery();
            }
        }

        static object ToDb(object value) => value switch
        {
            null => DBNull.Value,
            DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
            Guid g => g.ToString(),
            Enum e => Convert.ToInt64(e),
            bool b => b ? 1 : 0,
            _ => value
        };

        static object FromDb(object value, Type type)
        {
            if (value is DBNull) return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(DateTime)) return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(Guid)) return Guid.Parse((string)value);
            if (type.IsEnum) return Enum.ToObject(type, value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static void SetSingleReferenceIds(Entity entity)
        {
            foreach (var p in entity.GetType().GetProperties().Where(p => typeof(Entity).IsAssignableFrom(p.PropertyType)))
                if (p.GetValue(entity) is Entity child && entity.GetType().GetProperty(p.Name + "Id") is { } idProperty)
                    idProperty.SetValue(entity, child.Id);
        }

        static IEnumerable<(PropertyInfo List, PropertyInfo Key)> ChildLists(Type type) =>
            from p in type.GetProperties()
            where p.PropertyType.IsGenericType && typeof(Entity).IsAssignableFrom(p.PropertyType.GetGenericArguments()[0])
            let key = p.GetCustomAttribute<ForeignKeyAttribute>()
            where key != null
            select (p, p.PropertyType.GetGenericArguments()[0].GetProperty(key.Name));

        void Write(SqliteConnection connection, Entity entity)
        {
            foreach (var p in entity.GetType().GetProperties().Where(p => typeof(Entity).IsAssignableFrom(p.PropertyType)))
                if (p.GetValue(entity) is Entity child)
                    Write(connection, child);
            SetSingleReferenceIds(entity);

            var type = entity.GetType();
            var columns = Columns(type).Where(p => p.Name != nameof(Entity.Id)).ToArray();
            using (var command = connection.CreateCommand())
            {
                bool insert = entity.Id == 0;
                command.CommandText = insert
                    ? $"INSERT INTO \"{type.Name}\" ({string.Join(", ", columns.Select(c => $"\"{c.Name}\""))}) VALUES ({string.Join(", ", columns.Select(c => "$" + c.Name))}); SELECT last_insert_rowid()"
                    : $"UPDATE \"{type.Name}\" SET {string.Join(", ", columns.Select(c => $"\"{c.Name}\" = ${c.Name}"))} WHERE \"Id\" = $Id";
                foreach (var c in columns)
                    command.Parameters.AddWithValue("$" + c.Name, ToDb(c.GetValue(entity)));
                command.Parameters.AddWithValue("$Id", entity.Id);
                if (insert)
                    entity.Id = Convert.ToInt64(command.ExecuteScalar());
                else
                    command.ExecuteNonQuery();
            }

            foreach (var (list, key) in ChildLists(type))
                if (list.GetValue(entity) is IEnumerable children)
                    foreach (Entity child in children.OfType<Entity>().Where(c => c.Id == 0))
                    {
                        key.SetValue(child, entity.Id);
                        Write(connection, child);
                    }
        }

        List<T> Read<T>(SqliteConnection connection, string where = null, object value = null) where T : Entity => Read(connection, typeof(T), where, value).Cast<T>().ToList();

        List<object> Read(SqliteConnection connection, Type type, string where, object value)
        {
            var result = new List<object>();
            var columns = Columns(type);
            using var command = connection.CreateCommand();
            command.CommandText = $"SELECT {string.Join(", ", columns.Select(c => $"\"{c.Name}\""))} FROM \"{type.Name}\"" + (where == null ? "" : $" WHERE \"{where}\" = $value");
            if (where != null)
                command.Parameters.AddWithValue("$value", ToDb(value));
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var entity = Activator.CreateInstance(type);
                for (int i = 0; i < columns.Length; i++)
                    columns[i].SetValue(entity, FromDb(reader.GetValue(i), columns[i].PropertyType));
                result.Add(entity);
            }
            return result;
        }

        void Include(SqliteConnection connection, Entity entity, PropertyInfo property)
        {
            if (typeof(Entity).IsAssignableFrom(property.PropertyType))
            {
                if (entity.GetType().GetProperty(property.Name + "Id")?.GetValue(entity) is long id)
                    property.SetValue(entity, Read(connection, property.PropertyType, nameof(Entity.Id), id).FirstOrDefault());
                return;
            }
            var (list, key) = ChildLists(entity.GetType()).FirstOrDefault(l => l.List == property);
            if (list == null) return;
            var children = (IList)Activator.CreateInstance(property.PropertyType);
            foreach (var child in Read(connection, property.PropertyType.GetGenericArguments()[0], key.Name, entity.Id))
                children.Add(child);
            property.SetValue(entity, children);
        }

        List<T> Load<T>(Func<T, bool> predicate, Expression<Func<T, object>>[] includes) where T : Entity
        {
            using var connection = Open();
            var rows = Read<T>(connection).Where(predicate ?? (_ => true)).ToList();
            foreach (var include in includes ?? Array.Empty<Expression<Func<T, object>>>())
            {
                var body = include.Body is UnaryExpression u ? u.Operand : include.Body;
                if (body is MemberExpression { Member: PropertyInfo property })
                    foreach (var row in rows)
                        Include(connection, row, property);
            }
            return rows;
        }

        public void Insert<T>(T entity) where T : Entity
        {
            using var connection = Open();
            Write(connection, entity);
        }

        public Task<T> InsertAsync<T>(T entity) where T : Entity => Task.Run(() => { Insert(entity); return entity; });

        public T Update<T>(T entity) where T : Entity
        {
            using var connection = Open();
            Write(connection, entity);
            return entity;
        }

        public Task<T> UpdateAsync<T>(T entity) where T : Entity => Task.Run(() => Update(entity));

        public void Delete<T>(T entity) where T : Entity
        {
            using var connection = Open();
            using var command = connection.CreateCommand();
            command.CommandText = $"DELETE FROM \"{entity.GetType().Name}\" WHERE \"Id\" = $Id";
            command.Parameters.AddWithValue("$Id", entity.Id);
            command.ExecuteNonQuery();
        }

        public void DeleteAsync<T>(T entity) where T : Entity => Delete(entity);

        public IEnumerable<T> Select<T>() where T : Entity => Load<T>(null, null);

        public Task<IEnumerable<T>> SelectAsync<T>() where T : Entity => Task.Run(() => Select<T>());

        public Task<List<T>> Get<T>() where T : Entity => Task.Run(() => Load<T>(null, null));

        public Task<T> Get<T>(Expression<Func<T, bool>> predicate) where T : Entity => Task.Run(() => Load(predicate.Compile(), null).FirstOrDefault());

        public T GetById<T>(long id) where T : Entity => Load<T>(e => e.Id == id, null).FirstOrDefault();

        public IEnumerable<T> Where<T>(Expression<Func<T, bool>> predicate) where T : Entity => Load(predicate.Compile(), null);

        public Task<IEnumerable<T>> WhereAsync<T>(Expression<Func<T, bool>> predicate) where T : Entity => Task.Run(() => Where(predicate));

        public IEnumerable<T> WhereIncludes<T>(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes) where T : Entity => Load(predicate.Compile(), includes);

        public Task<List<T>> WhereIncludesAsync<T>(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes) where T : Entity => Task.Run(() => Load(predicate.Compile(), includes));

        public IEnumerable<T> SelectIncludes<T>(params Expression<Func<T, object>>[] includes) where T : Entity => Load(null, includes);

        public Task<List<T>> SelectIncludesAsync<T>(params Expression<Func<T, object>>[] includes) where T : Entity => Task.Run(() => Load(null, includes));
    }
}
