// Stand-in for the maker's VallaLio.Seed.NLayer.Data contract: the members the domain calls.
namespace VallaLio.Seed.NLayer.Data
{
    using System.Collections.Generic;

    public interface IDataContext
    {
        IEnumerable<T> Set<T>();

        void Add<T>(T entity);

        void SaveChanges();
    }
}
