namespace TeldaDor.ServicePart.Models.Cheque
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Name/value mark of a normalized cheque.
    /// </summary>
    [ProtoContract]
    [DataContract(Namespace = "", Name = "MarkModel")]
    public class CoreMarkModel
    {
        [ProtoMember(1)]
        [DataMember(Order = 1, Name = "Name")]
        public String Name { get; set; }

        [ProtoMember(2)]
        [DataMember(Order = 2, Name = "Value")]
        public String Value { get; set; }
    }
}
