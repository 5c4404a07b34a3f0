namespace TeldaDor.ServicePart.Models.Cheque
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Name/value attribute of a normalized cheque.
    /// </summary>
    [ProtoContract]
    [DataContract(Namespace = "", Name = "ChequeAttributesModel")]
    public class CoreChequeAttributesModel
    {
        public CoreChequeAttributesModel()
        {
        }

        public CoreChequeAttributesModel(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [ProtoMember(1)]
        [DataMember(Order = 1, Name = "Name")]
        public String Name { get; private set; }

        [ProtoMember(2)]
        [DataMember(Order = 2, Name = "Value")]
        public String Value { get; private set; }
    }
}
