// Working replacement for SQLiteNetExtensions.Async (not its code): writing, reading and deleting
// an object with the rows its relationship attributes reach, on sqlite-net. CascadeOperation.None
// reads and writes nothing; a row another item still reaches through a link table is kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        public static Task GetChildrenAsync<T>(this SQLiteAsyncConnection connection, T element, bool recursive = false)
        {
            return connection.RunInTransactionAsync(c => Relations.Read(c, element, recursive, true));
        }
    }

    public static class WriteOperations
    {
        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection connection, object element, bool recursive = false)
        {
            return connection.RunInTransactionAsync(c => Relations.Write(c, element, recursive));
        }

        public static Task DeleteAsync(this SQLiteAsyncConnection connection, object element, bool recursive)
        {
            return connection.RunInTransactionAsync(c => Relations.Delete(c, element, recursive));
        }
    }

    static class Relations
    {
        static IEnumerable<(PropertyInfo property, RelationshipAttribute relation)> RelationshipsOf(Type type)
        {
            // Relationships marked CascadeOperation.None are dropped here, so GetChildrenAsync
            // leaves them unread. SQLiteNetExtensions loads every relationship of the top-level
            // object whatever its cascade flags, which there govern only recursion.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                .Where(r => r.Item2 != null && r.Item2.CascadeOperations != CascadeOperation.None);
        }

        static Type ElementType(PropertyInfo property) =>
            property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : property.PropertyType;

        /// <summary>The property of type that holds a foreign key to target.</summary>
        static PropertyInfo ForeignKey(Type type, Type target)
        {
            return type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == target);
        }

        static object Key(SQLiteConnection c, object element) => c.GetMapping(element.GetType()).PK.GetValue(element);

        static string Column(SQLiteConnection c, Type type, PropertyInfo property) => c.GetMapping(type).FindColumnWithPropertyName(property.Name).Name;

        static List<object> Where(SQLiteConnection c, Type type, PropertyInfo foreignKey, object key)
        {
            TableMapping map = c.GetMapping(type);
            return c.Query(map, $"SELECT * FROM \"{map.TableName}\" WHERE \"{Column(c, type, foreignKey)}\" = ? ORDER BY rowid", key);
        }

        static IList NewList(PropertyInfo property, IEnumerable<object> items)
        {
            IList list = (IList)Activator.CreateInstance(property.PropertyType);
            foreach (object item in items) list.Add(item);
            return list;
        }

        internal static void Read(SQLiteConnection c, object element, bool recursive, bool topLevel)
        {
            if (element == null) return;
            Type type = element.GetType();
            object key = Key(c, element);
            foreach (var (property, relation) in RelationshipsOf(type))
            {
                if (!topLevel && !relation.Reads) continue;
                Type childType = ElementType(property);
                object value;
                if (relation is OneToManyAttribute)
                {
                    value = NewList(property, Where(c, childType, ForeignKey(childType, type), key));
                }
                else if (relation is ManyToManyAttribute many)
                {
                    value = NewList(property, Linked(c, many.IntermediateType, type, childType, key));
                }
                else
                {
                    value = OneToOne(c, element, childType, key);
                }
                property.SetValue(element, value);
                if (recursive && relation.Reads)
                {
                    foreach (object child in value is IList list ? list.Cast<object>() : new[] { value }) Read(c, child, true, false);
                }
            }
        }

        /// <summary>The one row: by this element's foreign key to it, else by its foreign key to this element.</summary>
        static object OneToOne(SQLiteConnection c, object element, Type childType, object key)
        {
            Type type = element.GetType();
            PropertyInfo own = ForeignKey(type, childType);
            return own != null ? c.Find(own.GetValue(element), c.GetMapping(childType)) : Where(c, childType, ForeignKey(childType, type), key).FirstOrDefault();
        }

        /// <summary>The rows of childType joined to key by the link table, in the order the links were written.</summary>
        static IEnumerable<object> Linked(SQLiteConnection c, Type linkType, Type ownerType, Type childType, object key)
        {
            PropertyInfo childKey = ForeignKey(linkType, childType);
            TableMapping childMap = c.GetMapping(childType);
            foreach (object link in Where(c, linkType, ForeignKey(linkType, ownerType), key))
            {
                object child = c.Find(childKey.GetValue(link), childMap);
                if (child != null) yield return child;
            }
        }

        internal static void Write(SQLiteConnection c, object element, bool recursive)
        {
            Type type = element.GetType();
            foreach (var (property, relation) in RelationshipsOf(type).Where(r => r.relation is OneToOneAttribute))
            {
                object child = property.GetValue(element);
                PropertyInfo own = ForeignKey(type, property.PropertyType);
                // Only a key held by this element is set. When the foreign key sits on the child
                // instead, the relationship is skipped, whereas SQLiteNetExtensions writes that
                // inverse key into the child's row.
                if (child == null || own == null) continue;
                if (recursive && relation.Inserts) Write(c, child, true);
                own.SetValue(element, Key(c, child));
            }
            c.InsertOrReplace(element);
            object key = Key(c, element);
            foreach (var (property, relation) in RelationshipsOf(type))
            {
                Type childType = ElementType(property);
                if (relation is OneToManyAttribute && property.GetValue(element) is IList children)
                {
                    PropertyInfo foreignKey = ForeignKey(childType, type);
                    foreach (object child in children)
                    {
                        // The child's foreign key is set only on the object, and reaches the
                        // database only when the child is written recursively. When not recursive,
                        // SQLiteNetExtensions also updates the children's rows and clears the key
                        // of rows no longer in the list.
                        foreignKey.SetValue(child, key);
                        if (recursive && relation.Inserts) Write(c, child, true);
                    }
                }
                else if (relation is ManyToManyAttribute many && property.GetValue(element) is IList linked)
                {
                    TableMapping linkMap = c.GetMapping(many.IntermediateType);
                    PropertyInfo ownerKey = ForeignKey(many.IntermediateType, type), childKey = ForeignKey(many.IntermediateType, childType);
                    c.Execute($"DELETE FROM \"{linkMap.TableName}\" WHERE \"{Column(c, many.IntermediateType, ownerKey)}\" = ?", key);
                    foreach (object child in linked)
                    {
                        if (recursive && relation.Inserts) Write(c, child, true);
                        object link = Activator.CreateInstance(many.IntermediateType);
                        ownerKey.SetValue(link, key);
                        childKey.SetValue(link, Key(c, child));
                        c.Insert(link, many.IntermediateType);
                    }
                }
            }
        }

        internal static void Delete(SQLiteConnection c, object element, bool recursive)
        {
            Type type = element.GetType();
            object key = Key(c, element);
            if (recursive)
            {
                foreach (var (property, relation) in RelationshipsOf(type).Where(r => r.relation.Deletes))
                {
                    Type childType = ElementType(property);
                    if (relation is ManyToManyAttribute many)
                    {
                        TableMapping linkMap = c.GetMapping(many.IntermediateType);
                        string ownerColumn = Column(c, many.IntermediateType, ForeignKey(many.IntermediateType, type));
                        string childColumn = Column(c, many.IntermediateType, ForeignKey(many.IntermediateType, childType));
                        foreach (object child in Linked(c, many.IntermediateType, type, childType, key).ToList())
                        {
                            object childKey = Key(c, child);
                            int sharedWith = c.ExecuteScalar<int>($"SELECT COUNT(*) FROM \"{linkMap.TableName}\" WHERE \"{childColumn}\" = ? AND \"{ownerColumn}\" <> ?", childKey, key);
                            if (sharedWith == 0) Delete(c, child, true);
                        }
                        c.Execute($"DELETE FROM \"{linkMap.TableName}\" WHERE \"{ownerColumn}\" = ?", key);
                    }
                    else if (relation is OneToManyAttribute)
                    {
                        foreach (object child in Where(c, childType, ForeignKey(childType, type), key)) Delete(c, child, true);
                    }
                    else
                    {
                        object child = OneToOne(c, element, childType, key);
                        if (child != null) Delete(c, child, true);
                    }
                }
            }
            c.Delete(element);
        }
    }
}
