/*
 * Stores extension descriptors in the LiteDB collection named descriptors, reached through two
 * views of that one collection. The typed view reads and writes BaseDescriptor objects. The raw
 * BsonDocument view returns a record as JSON text, which PluginManager validates and migrates.
 */
using VelsaRo.SDK.Mi.Descriptor;
using LiteDB;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TeldaDor.SdkManager.Mi
{
    public class DescriptorDao
    {
        private const string DescriptorCollectionName = "descriptors";
        private readonly LiteDatabase _db;
        private readonly ILiteCollection<BaseDescriptor> _collection;
        private readonly ILiteCollection<BsonDocument> _rawCollection;

        public DescriptorDao(LiteDatabase db)
        {
            _db = db;
            _collection = db.GetCollection<BaseDescriptor>(DescriptorCollectionName);
            _rawCollection = db.GetCollection<BsonDocument>(DescriptorCollectionName);
        }

        public void Insert(BaseDescriptor descriptor)
        {
            // A zero id lets LiteDB assign the next integer id, so any id already on the
            // descriptor is discarded.
            descriptor.Id = 0;
            _collection.Insert(descriptor);
        }

        public void Update(BaseDescriptor descriptor)
        {
            _collection.Update(descriptor);
        }

        public BaseDescriptor FindById(int id)
        {
            return _collection.FindById(id);
        }

        public IEnumerable<BaseDescriptor> FindAll()
        {
            return _collection.FindAll();
        }

        public string FindByIdJson(int id, bool pretty = false)
        {
            BsonDocument doc = _rawCollection.FindById(id);
            if (doc == null) return null;

            // LiteDB's JSON text is reparsed with Json.NET only to choose between indented and
            // compact output.
            return JToken.Parse(doc.ToString()).ToString(
                pretty ? Formatting.Indented : Formatting.None
            );
        }

        public void Delete(int id)
        {
            _collection.Delete(id);
        }
    }
}
