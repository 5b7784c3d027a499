/*
 * Generic base that gives subclasses an Id of any key type, marked as the SQLite primary key.
 */
using GalroVan.Data;
using Newtonsoft.Json;
using SQLite;

namespace JalvaTro.Data
{
    public abstract class Model<TKey> : IHaveIdentity<TKey>
    {
        [PrimaryKey]
        public TKey Id { get; set; }

        protected Model()
        {
        }
    }
}
