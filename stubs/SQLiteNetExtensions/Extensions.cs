// Stand-in for SQLiteNetExtensions.Async (package not served): the *WithChildren, GetChildren and recursive Delete calls the
// app makes, done for real on the served sqlite-net-pcl. A OneToMany property is read from the child rows whose
// [ForeignKey(typeof(Parent))] column holds the parent's primary key; a ManyToOne property from the row that the element's
// own foreign key names. Recursion follows only the relationships whose CascadeOperations allow it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    static class Relations
    {
        public static IEnumerable<(PropertyInfo Property, RelationshipAttribute Attribute)> Of(Type type) =>
            type.GetRuntimeProperties().Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true))).Where(r => r.Item2 != null);

        static bool Cascades(RelationshipAttribute attribute, CascadeOperation operation) => (attribute.CascadeOperations & operation) == operation;

        static Type ElementType(Type collectionType) => collectionType.IsArray ? collectionType.GetElementType()
            : collectionType.GetTypeInfo().IsGenericType ? collectionType.GenericTypeArguments[0]
            : collectionType.GetInterfaces().First(i => i.GetTypeInfo().IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GenericTypeArguments[0];

        // The child's property that holds the parent's key: the one named by the attribute, else the one marked
        // [ForeignKey(typeof(Parent))], else the one called <Parent>Id.
        static PropertyInfo ForeignKey(Type owner, Type target, string name, string fallbackName)
        {
            var properties = owner.GetRuntimeProperties().ToList();
            return (name != null ? properties.FirstOrDefault(p => p.Name == name) : null)
                ?? properties.FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.GetTypeInfo().IsAssignableFrom(target.GetTypeInfo()) == true)
                ?? properties.FirstOrDefault(p => p.Name == fallbackName + "Id");
        }

        static PropertyInfo ChildForeignKey(Type parentType, Type childType, RelationshipAttribute attribute) =>
            ForeignKey(childType, parentType, attribute.InverseForeignKey, parentType.Name);

        static PropertyInfo OwnForeignKey(Type ownerType, PropertyInfo relation, RelationshipAttribute attribute) =>
            ForeignKey(ownerType, relation.PropertyType, attribute.ForeignKey, relation.Name);

        static object PrimaryKey(SQLiteConnection c, object element) => c.GetMapping(element.GetType()).PK?.GetValue(element);

        static string Column(TableMapping map, PropertyInfo property) => map.FindColumnWithPropertyName(property.Name).Name;

        static IEnumerable<object> Children(SQLiteConnection c, Type childType, PropertyInfo foreignKey, object key)
        {
            var map = c.GetMapping(childType);
            return c.Query(map, "select * from \"" + map.TableName + "\" where \"" + Column(map, foreignKey) + "\" = ?", key);
        }

        static object MakeCollection(Type collectionType, Type elementType, List<object> items)
        {
            if (collectionType.IsArray)
            {
                var array = Array.CreateInstance(elementType, items.Count);
                for (var i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return array;
            }
            var list = (IList)Activator.CreateInstance(collectionType.GetTypeInfo().IsInterface ? typeof(List<>).MakeGenericType(elementType) : collectionType);
            foreach (var item in items)
                list.Add(item);
            return list;
        }

        public static void GetChildren(SQLiteConnection c, object element, bool recursive, HashSet<string> path = null)
        {
            var key = PrimaryKey(c, element);
            path = path ?? new HashSet<string>();
            // A row already being loaded higher up the current path returns here with its
            // relationships left unset, and a row met again on another branch is read as a new
            // object. The library keeps one cached instance per type and key instead.
            if (key == null || !path.Add(element.GetType().FullName + "#" + key))
                return;
            foreach (var (property, attribute) in Of(element.GetType()))
            {
                var deeper = recursive && Cascades(attribute, CascadeOperation.CascadeRead);
                if (attribute is OneToManyAttribute)
                {
                    var childType = ElementType(property.PropertyType);
                    var foreignKey = ChildForeignKey(element.GetType(), childType, attribute);
                    if (foreignKey == null)
                        continue;
                    var children = Children(c, childType, foreignKey, key).ToList();
                    if (deeper)
                        foreach (var child in children)
                            GetChildren(c, child, true, path);
                    property.SetValue(element, MakeCollection(property.PropertyType, childType, children));
                }
                else if (attribute is ManyToOneAttribute)
                {
                    var foreignKey = OwnForeignKey(element.GetType(), property, attribute);
                    var value = foreignKey?.GetValue(element);
                    object parent = null;
                    if (value != null)
                    {
                        try { parent = c.Find(value, c.GetMapping(property.PropertyType)); }
                        catch (SQLiteException) { } // the related type has no table in this database
                    }
                    if (parent != null && deeper)
                        GetChildren(c, parent, true, path);
                    property.SetValue(element, parent);
                }
            }
            path.Remove(element.GetType().FullName + "#" + key);
        }

        public static void InsertOrReplaceWithChildren(SQLiteConnection c, object element, bool recursive)
        {
            var relations = Of(element.GetType()).ToList();
            foreach (var (property, attribute) in relations.Where(r => r.Attribute is ManyToOneAttribute))
            {
                var parent = property.GetValue(element);
                if (parent == null)
                    continue;
                if (recursive && Cascades(attribute, CascadeOperation.CascadeInsert))
                    InsertOrReplaceWithChildren(c, parent, true);
                OwnForeignKey(element.GetType(), property, attribute)?.SetValue(element, PrimaryKey(c, parent));
            }
            c.InsertOrReplace(element, element.GetType());
            var key = PrimaryKey(c, element);
            foreach (var (property, attribute) in relations.Where(r => r.Attribute is OneToManyAttribute))
            {
                if (!(property.GetValue(element) is IEnumerable children))
                    continue;
                var childType = ElementType(property.PropertyType);
                var foreignKey = ChildForeignKey(element.GetType(), childType, attribute);
                var childMap = c.GetMapping(childType);
                foreach (var child in children.Cast<object>().Where(x => x != null))
                {
                    foreignKey?.SetValue(child, key);
                    if (recursive && Cascades(attribute, CascadeOperation.CascadeInsert))
                        InsertOrReplaceWithChildren(c, child, true);
                    else if (foreignKey != null && childMap.PK != null)
                        c.Execute("update \"" + childMap.TableName + "\" set \"" + Column(childMap, foreignKey) + "\" = ? where \"" + childMap.PK.Name + "\" = ?",
                            key, childMap.PK.GetValue(child));
                }
            }
        }

        public static void Delete(SQLiteConnection c, object element, bool recursive)
        {
            var key = PrimaryKey(c, element);
            if (recursive && key != null)
            {
                foreach (var (property, attribute) in Of(element.GetType()).Where(r => Cascades(r.Attribute, CascadeOperation.CascadeDelete)))
                {
                    if (attribute is OneToManyAttribute)
                    {
                        var childType = ElementType(property.PropertyType);
                        var foreignKey = ChildForeignKey(element.GetType(), childType, attribute);
                        if (foreignKey != null)
                            foreach (var child in Children(c, childType, foreignKey, key).ToList())
                                Delete(c, child, true);
                    }
                    else if (property.GetValue(element) is object parent)
                        Delete(c, parent, true);
                }
            }
            c.Delete(element);
        }

        public static TResult Read<TResult>(SQLiteAsyncConnection conn, Func<SQLiteConnection, TResult> read)
        {
            var c = conn.GetConnection();
            using (c.Lock())
                return read(c);
        }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    using SQLiteNetExtensions.Extensions;

    public static class ReadOperationsAsync
    {
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false)
            where T : new() =>
            Task.Run(() => Relations.Read(conn, c =>
            {
                var query = c.Table<T>();
                var elements = (filter == null ? query : query.Where(filter)).ToList();
                foreach (var element in elements)
                    Relations.GetChildren(c, element, recursive);
                return elements;
            }));

        public static Task GetChildrenAsync<T>(this SQLiteAsyncConnection conn, T element, bool recursive = false) =>
            Task.Run(() => Relations.Read(conn, c => { Relations.GetChildren(c, element, recursive); return element; }));

        public static Task<T> FindWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new() =>
            Task.Run(() => Relations.Read(conn, c =>
            {
                var element = c.Find<T>(pk);
                if (element != null)
                    Relations.GetChildren(c, element, recursive);
                return element;
            }));
    }

    public static class WriteOperationsAsync
    {
        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false) =>
            conn.RunInTransactionAsync(c => Relations.InsertOrReplaceWithChildren(c, element, recursive));

        public static Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive = false) =>
            conn.RunInTransactionAsync(c =>
            {
                foreach (var element in elements)
                    Relations.InsertOrReplaceWithChildren(c, element, recursive);
            });

        public static Task DeleteAsync(this SQLiteAsyncConnection conn, object element, bool recursive) =>
            conn.RunInTransactionAsync(c => Relations.Delete(c, element, recursive));

        public static Task DeleteAllAsync(this SQLiteAsyncConnection conn, IEnumerable objects, bool recursive = false) =>
            conn.RunInTransactionAsync(c =>
            {
                foreach (var element in objects)
                    Relations.Delete(c, element, recursive);
            });
    }
}
