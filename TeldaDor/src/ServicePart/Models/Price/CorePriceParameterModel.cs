/*
 * Holds one named string value of a price entry, serialized by protobuf field number and
 * data-contract order. Name is fixed after construction or deserialization, while Value can still
 * be set publicly.
 */
namespace TeldaDor.ServicePart.Models.Price
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    [ProtoContract]
    [DataContract(Namespace = "", Name = "PriceParameter")]
    public class CorePriceParameterModel
    {
        public CorePriceParameterModel()
        {
        }

        public CorePriceParameterModel(string name, string value)
        {
            Name = name;
            Value = value;
        }
        
        [ProtoMember(1)]
        [DataMember(Order = 1, Name = "Name")]
        public String Name { get; private set; }

        [ProtoMember(2)]
        [DataMember(Order = 2, Name = "Value")]
        public String Value { get; set; }
        
        /// <summary>
        /// A null Name or Value appears as empty text in the formatted output.
        /// </summary>
        public override String ToString()
        {
            return string.Format("Name: {0}, Value: {1}", Name, Value);
        }
    }
}
