// Stand-in for the SimpleSQL package: a table-per-class SQLite store over Microsoft.Data.Sqlite, database file in persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;
using UnityEngine;

namespace SimpleSQL
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }

    public class SimpleSQLManager : MonoBehaviour
    {
        public const string DatabaseFileName = "purple.db";

        private SqliteConnection connection;

        // Opened on first use, so the manager works before its own Awake has run.
        private SqliteConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    Directory.CreateDirectory(Application.persistentDataPath);
                    SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder
                    {
                        DataSource = Path.Combine(Application.persistentDataPath, DatabaseFileName),
                        Pooling = false
                    };
                    connection = new SqliteConnection(builder.ToString());
                    connection.Open();
                }
                return connection;
            }
        }

        private void OnDestroy()
        {
            connection?.Dispose();
            connection = null;
        }

        public int CreateTable<T>()
        {
            List<string> columns = new List<string>();
            foreach (PropertyInfo p in Columns(typeof(T)))
            {
                string column = p.Name + " " + SqlType(p.PropertyType);
                if (p.IsDefined(typeof(PrimaryKeyAttribute)))
                {
                    column += " PRIMARY KEY";
                    if (p.IsDefined(typeof(AutoIncrementAttribute)))
                    {
                        column += " AUTOINCREMENT";
                    }
                }
                columns.Add(column);
            }
            // CREATE TABLE IF NOT EXISTS leaves an existing table as it is, so a property added
            // later gets no column. The sqlite-net CreateTable adds missing columns to an existing
            // table.
            return Execute("CREATE TABLE IF NOT EXISTS " + typeof(T).Name + " (" + string.Join(", ", columns) + ")");
        }

        public int Execute(string sql, params object[] args)
        {
            using (SqliteCommand command = Command(sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public List<T> Query<T>(string sql, params object[] args) where T : new()
        {
            List<T> rows = new List<T>();
            Dictionary<string, PropertyInfo> byName = Columns(typeof(T)).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            using (SqliteCommand command = Command(sql, args))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    T row = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (byName.TryGetValue(reader.GetName(i), out PropertyInfo p) && !reader.IsDBNull(i))
                        {
                            Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                            p.SetValue(row, Convert.ChangeType(reader.GetValue(i), type));
                        }
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// This runs the SELECT at once and returns a List. The real Table&lt;T&gt;() returns a
        /// lazy TableQuery&lt;T&gt; that Where or OrderBy calls narrow before it runs.
        /// </summary>
        public List<T> Table<T>() where T : new()
        {
            return Query<T>("SELECT * FROM " + typeof(T).Name);
        }

        public int Insert(object obj)
        {
            return InsertAll(new[] { obj });
        }

        // Inserts in one transaction and writes each new AutoIncrement key back on its object.
        public int InsertAll(IEnumerable objects)
        {
            int count = 0;
            using (SqliteTransaction transaction = Connection.BeginTransaction())
            {
                foreach (object obj in objects)
                {
                    Type type = obj.GetType();
                    PropertyInfo[] columns = Columns(type).Where(p => !p.IsDefined(typeof(AutoIncrementAttribute))).ToArray();
                    string names = string.Join(", ", columns.Select(p => p.Name));
                    string marks = string.Join(", ", columns.Select(p => "?"));
                    count += Execute("INSERT INTO " + type.Name + " (" + names + ") VALUES (" + marks + ")", columns.Select(p => p.GetValue(obj)).ToArray());
                    PropertyInfo key = Columns(type).FirstOrDefault(p => p.IsDefined(typeof(AutoIncrementAttribute)));
                    if (key != null)
                    {
                        using (SqliteCommand command = Command("SELECT last_insert_rowid()", new object[0]))
                        {
                            key.SetValue(obj, Convert.ChangeType(command.ExecuteScalar(), Nullable.GetUnderlyingType(key.PropertyType) ?? key.PropertyType));
                        }
                    }
                }
                transaction.Commit();
            }
            return count;
        }

        public int UpdateTable(object obj)
        {
            Type type = obj.GetType();
            PropertyInfo key = PrimaryKey(type);
            PropertyInfo[] columns = Columns(type).Where(p => p != key).ToArray();
            string assignments = string.Join(", ", columns.Select(p => p.Name + " = ?"));
            List<object> args = columns.Select(p => p.GetValue(obj)).ToList();
            args.Add(key.GetValue(obj));
            return Execute("UPDATE " + type.Name + " SET " + assignments + " WHERE " + key.Name + " = ?", args.ToArray());
        }

        public int Delete(object obj)
        {
            Type type = obj.GetType();
            PropertyInfo key = PrimaryKey(type);
            return Execute("DELETE FROM " + type.Name + " WHERE " + key.Name + " = ?", key.GetValue(obj));
        }

        // Each '?' outside quotes becomes a named parameter bound to the next argument.
        private SqliteCommand Command(string sql, object[] args)
        {
            SqliteCommand command = Connection.CreateCommand();
            StringBuilder text = new StringBuilder();
            bool quoted = false;
            int next = 0;
            foreach (char c in sql)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                if (c == '?' && !quoted)
                {
                    string name = "@p" + next;
                    command.Parameters.AddWithValue(name, next < args.Length && args[next] != null ? args[next] : DBNull.Value);
                    text.Append(name);
                    next++;
                }
                else
                {
                    text.Append(c);
                }
            }
            command.CommandText = text.ToString();
            return command;
        }

        private static PropertyInfo[] Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && !p.IsDefined(typeof(IgnoreAttribute)))
                .ToArray();
        }

        private static PropertyInfo PrimaryKey(Type type)
        {
            PropertyInfo key = Columns(type).FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute)));
            if (key == null)
            {
                throw new NotSupportedException(type.Name + " has no [PrimaryKey]");
            }
            return key;
        }

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                return "REAL";
            }
            if (type == typeof(string))
            {
                return "TEXT";
            }
            return "INTEGER";
        }
    }
}
