namespace TeldaDor.ServicePart.Models.Cheque
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// One line of a normalized cheque.
    /// </summary>
    [ProtoContract]
    [DataContract(Namespace = "", Name = "ChequePositionsModel")]
    public class CoreChequePositionsModel
    {
        public CoreChequePositionsModel()
        {
        }

        public CoreChequePositionsModel(string name, double count, double total, double discount, string category)
        {
            Name = name;
            Count = count;
            Total = total;
            Discount = discount;
            Category = category;
        }

        [ProtoMember(1)]
        [DataMember(Order = 1, Name = "Name")]
        public String Name { get; private set; }

        [ProtoMember(2)]
        [DataMember(Order = 2, Name = "Count")]
        public double Count { get; private set; }

        [ProtoMember(3)]
        [DataMember(Order = 3, Name = "Total")]
        public double Total { get; private set; }

        [ProtoMember(4)]
        [DataMember(Order = 4, Name = "Discount")]
        public double Discount { get; private set; }

        [ProtoMember(5)]
        [DataMember(Order = 5, Name = "Category")]
        public String Category { get; private set; }

        [ProtoMember(6)]
        [DataMember(Order = 6, Name = "Seller")]
        public String Seller { get; set; }

        [ProtoMember(7)]
        [DataMember(Order = 7, Name = "ExtId")]
        public String ExtId { get; set; }

        [ProtoMember(8)]
        [DataMember(Order = 8, Name = "Barcode")]
        public String Barcode { get; set; }
    }
}
