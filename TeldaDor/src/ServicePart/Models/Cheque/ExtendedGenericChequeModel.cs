namespace TeldaDor.ServicePart.Models.Cheque
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Cheque as it travels through the sender queue: the normalized model (when there is one) plus
    /// the queue's own id, time in seconds and amount in hundredths.
    /// </summary>
    [ProtoContract]
    [DataContract(Namespace = "", Name = "ExtendedGenericChequeModel")]
    public class ExtendedGenericChequeModel
    {
        public ExtendedGenericChequeModel()
        {
        }

        public ExtendedGenericChequeModel(CoreNormalizedChequeModel model)
        {
            CoreNormalizedModel = model;
            Id = model.Number;
            Ts = model.Timestamp;
            Amount = (long)(model.Amount * 100);
        }

        [ProtoMember(1)]
        [DataMember(Order = 1, Name = "CoreNormalizedModel")]
        public CoreNormalizedChequeModel CoreNormalizedModel { get; private set; }

        [ProtoMember(2)]
        [DataMember(Order = 2, Name = "Id")]
        public String Id { get; private set; }

        [ProtoMember(3)]
        [DataMember(Order = 3, Name = "Ts")]
        public long Ts { get; set; }

        [ProtoMember(4)]
        [DataMember(Order = 4, Name = "DeltaWasAdded")]
        public bool DeltaWasAdded { get; set; }

        [ProtoMember(5)]
        [DataMember(Order = 5, Name = "Amount")]
        public long Amount { get; private set; }

        [ProtoMember(6)]
        [DataMember(Order = 6, Name = "Rawbody")]
        public byte[] Rawbody { get; private set; }
    }
}
