/*
 * Pairs a price name with a list of parameters for protobuf and data-contract serialization, and
 * renders it as JSON in ToString. The serialization hooks replace a null Params with an empty
 * list, so both reading and writing work with an empty list instead of null.
 */
namespace TeldaDor.ServicePart.Models.Price
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using ProtoBuf;

    [ProtoContract]
    [DataContract(Namespace = "", Name = "PriceModel")]
    public class CorePriceModel
    {
        public CorePriceModel()
        {
        }

        /// <summary>
        /// Stores the given list reference itself, so later changes to that list show through
        /// Params.
        /// </summary>
        public CorePriceModel(String name, List<CorePriceParameterModel> parameters)
        {
            Name = name;
            Params = parameters;
        }

        [ProtoMember(1)]
        [DataMember(Order = 1, Name = "Name")]
        public String Name { get; private set; }

        [ProtoMember(2)]
        [DataMember(Order = 2, Name = "Params")]
        public List<CorePriceParameterModel> Params { get; private set; }
        
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            if (Params == null) Params = new List<CorePriceParameterModel>(); 
        }
        
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (Params == null) Params = new List<CorePriceParameterModel>(); 
        }
        
        public override String ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
