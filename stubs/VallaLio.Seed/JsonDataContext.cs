// Stand-in for the maker's database: every table in one JSON file, one property per entity class name,
// its rows holding value and string properties; navigation properties are joined by key on load.
namespace VallaLio.Seed.NLayer.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class JsonDataContext : IDataContext
    {
        private readonly string fileName;
        private readonly JObject store;
        private readonly Dictionary<Type, IList> tables = new Dictionary<Type, IList>();

        public JsonDataContext(string fileName)
        {
            this.fileName = fileName;
            using var reader = new JsonTextReader(File.OpenText(fileName)) { DateParseHandling = DateParseHandling.DateTimeOffset };
            this.store = JObject.Load(reader);
        }

        public IEnumerable<T> Set<T>()
        {
            lock (this.tables)
            {
                return this.Table(typeof(T)).Cast<T>().ToList();
            }
        }

        public void Add<T>(T entity)
        {
            lock (this.tables)
            {
                IList table = this.Table(typeof(T));
                typeof(T).GetProperty("Id").SetValue(entity, table.Cast<object>().Select(Id).DefaultIfEmpty().Max() + 1);
                table.Add(entity);
            }
        }

        public void SaveChanges()
        {
            lock (this.tables)
            {
                foreach (KeyValuePair<Type, IList> table in this.tables)
                {
                    this.store[table.Key.Name] = new JArray(table.Value.Cast<object>().Select(row =>
                        new JObject(Columns(table.Key).Select(p => new JProperty(p.Name, p.GetValue(row))))));
                }
                File.WriteAllText(this.fileName, this.store.ToString());
            }
        }

        private IList Table(Type type)
        {
            if (this.tables.TryGetValue(type, out IList table))
            {
                return table;
            }
            table = (IList)(this.store[type.Name] ?? new JArray()).ToObject(typeof(List<>).MakeGenericType(type));
            this.tables[type] = table;
            foreach (PropertyInfo navigation in type.GetProperties().Except(Columns(type)))
            {
                foreach (object row in table)
                {
                    if (navigation.PropertyType.IsGenericType)
                    {
                        Type rowType = navigation.PropertyType.GetGenericArguments()[0];
                        PropertyInfo ownerKey = rowType.GetProperty(type.Name + "Id");
                        var rows = (IList)Activator.CreateInstance(navigation.PropertyType);
                        foreach (object child in this.Table(rowType).Cast<object>().Where(r => Equals(ownerKey.GetValue(r), Id(row))))
                        {
                            rows.Add(child);
                        }
                        navigation.SetValue(row, rows);
                    }
                    else
                    {
                        object key = type.GetProperty(navigation.Name + "Id").GetValue(row);
                        navigation.SetValue(row, this.Table(navigation.PropertyType).Cast<object>().FirstOrDefault(r => Equals(Id(r), key)));
                    }
                }
            }
            return table;
        }

        private static IEnumerable<PropertyInfo> Columns(Type type) =>
            type.GetProperties().Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string));

        private static int Id(object row) => (int)row.GetType().GetProperty("Id").GetValue(row);
    }
}
