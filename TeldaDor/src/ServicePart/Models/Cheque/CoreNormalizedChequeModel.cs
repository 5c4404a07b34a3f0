/*
 * Holds one normalized cheque with its positions, marks and attributes, carries it through
 * protobuf and data-contract serialization, and flattens it into a string-keyed dictionary. The
 * full constructor stores the fields, fills an empty cashier from the first position that names a
 * seller, and builds Number from the timestamp, POS id and amount. Serialization hooks swap null
 * lists for empty ones. UpdateTimestamp keeps the first replaced timestamp in OrigTimestamp, and
 * ToDictionary uses PosExtId to look up the value it sends as poskey.
 */
namespace TeldaDor.ServicePart.Models.Cheque
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using TeldaDor.Common;
    using TeldaDor.Common.Configuration;
    using ProtoBuf;

    /// <summary>
    /// ProtoMember numbers and DataMember Order and Name values identify each field in the
    /// serialized forms, so renumbering or renaming them breaks reading data written earlier.
    /// </summary>
    [ProtoContract]
    [DataContract(Namespace = "", Name = "NormalizedChequeModel")]
    public class CoreNormalizedChequeModel
    {
        /// <summary>
        /// Token stored when the constructor receives a null token; IsGuestCard tests for this
        /// value.
        /// </summary>
        public static readonly String GuestUser = "guest@shop.example";

        public static readonly int PaymentTypeCash = 1;

        /// <summary>
        /// GetPaymentTypeByName falls back to this value for any name it does not recognise.
        /// </summary>
        public static readonly int PaymentTypeCard = 100;

        public static readonly int PaymentTypeVisa = 101;

        public static readonly int PaymentTypeMaster = 102;

        /// <summary>
        /// Upper bound on the length of the numbers built by GenerateNumber.
        /// </summary>
        private static readonly int MaxIdLength = 20;

        /// <summary>
        /// Used by the serializers; it leaves every member at its default, including null lists and
        /// a null Number.
        /// </summary>
        public CoreNormalizedChequeModel()
        {
        }

        public CoreNormalizedChequeModel(string synthPosExtId, string posId, string token, double amount, long timestamp, int currency, double discount, string cashier, int payment, string extId, List<CoreChequePositionsModel> positions, List<CoreMarkModel> marks, List<CoreChequeAttributesModel> attributes)
        {
            // A null token makes this a guest cheque.
            Token = token ?? GuestUser;
            Amount = amount;
            Timestamp = timestamp;
            Currency = currency;
            Discount = discount;
            Cashier = cashier;
            Payment = payment;
            Positions = positions;
            Marks = marks;
            Attributes = attributes;
            ExtId = extId;
            SynthPosExtId = synthPosExtId;

            // Must run after Cashier and Positions are assigned, because it reads both.
            UpdateSeller();

            // posId is used only here and is not stored, and this constructor leaves PosExtId
            // unset.
            Number = GenerateNumber(timestamp, amount, posId);
        }

        [ProtoMember(1)]
        [DataMember(Order = 1, Name = "Token")]
        public String Token { get; private set; }
        
        [ProtoMember(2)]
        [DataMember(Order = 2, Name = "Number")]
        public String Number { get; set; }
        
        [ProtoMember(3)]
        [DataMember(Order = 3, Name = "Amount")]
        public double Amount { get; private set; }
        
        [ProtoMember(4)]
        [DataMember(Order = 4, Name = "Timestamp")]
        public long Timestamp { get; private set; }
        
        [ProtoMember(5)]
        [DataMember(Order = 5, Name = "Currency")]
        public int Currency { get; private set; }
        
        [ProtoMember(6)]
        [DataMember(Order = 6, Name = "Discount")]
        public double Discount { get; private set; }
        
        [ProtoMember(7)]
        [DataMember(Order = 7, Name = "Cashier")]
        public String Cashier { get; private set; }
        
        [ProtoMember(8)]
        [DataMember(Order = 8, Name = "Payment")]
        public int Payment { get; private set; }
        
        [ProtoMember(9)]
        [DataMember(Order = 9, Name = "Positions")]
        public List<CoreChequePositionsModel> Positions { get; private set; }
        
        [ProtoMember(10)]
        [DataMember(Order = 10, Name = "Marks")]
        public List<CoreMarkModel> Marks { get; private set; }
        
        [ProtoMember(11)]
        [DataMember(Order = 11, Name = "Attributes")]
        public List<CoreChequeAttributesModel> Attributes { get; private set; }
        
        [ProtoMember(12)]
        [DataMember(Order = 12, Name = "ExtId")]
        public String ExtId { get; private set; }
        
        [ProtoMember(13)]
        [DataMember(Order = 13, Name = "PosExtId")]
        public String PosExtId { get; set; }

        [ProtoMember(14)]
        [DataMember(Order = 14, Name = "LocalTs")]
        public bool LocalTs { get; set; }
        
        [ProtoMember(15)]
        [DataMember(Order = 15, Name = "OrigTimestamp")]
        public long OrigTimestamp { get; private set; }
        
        [ProtoMember(16)]
        [DataMember(Order = 16, Name = "SynthPosExtId")]
        public String SynthPosExtId { get; set; }

        /// <summary>
        /// Runs before the serializer fills the members, so any list that is missing from the input
        /// stays empty rather than null.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            if (Positions == null) Positions = new List<CoreChequePositionsModel>();
            if (Marks == null) Marks = new List<CoreMarkModel>();
            if (Attributes == null) Attributes = new List<CoreChequeAttributesModel>();
        }

        /// <summary>
        /// Makes sure empty lists are written instead of nulls.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (Positions == null) Positions = new List<CoreChequePositionsModel>();
            if (Marks == null) Marks = new List<CoreMarkModel>();
            if (Attributes == null) Attributes = new List<CoreChequeAttributesModel>();
        }

        /// <summary>
        /// Leaves a non-empty Cashier alone; otherwise it takes the Seller of the first position
        /// whose Seller is non-empty, and keeps Cashier unchanged when no position has one or
        /// Positions is null or empty.
        /// </summary>
        public void UpdateSeller()
        {
            if (String.IsNullOrEmpty(Cashier))
            {
                if (Positions != null && Positions.Count > 0)
                {
                    foreach (var chequePositionsModel in Positions)
                    {
                        if (!String.IsNullOrEmpty(chequePositionsModel.Seller))
                        {
                            Cashier = chequePositionsModel.Seller;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the constructor got a null token, or when the token equals GuestUser exactly
        /// (ordinal, case-sensitive comparison).
        /// </summary>
        public bool IsGuestCard()
        {
            return GuestUser.Equals(Token);
        }

        /// <summary>
        /// Only the first replacement is recorded: with Timestamp 100, UpdateTimestamp(200) sets
        /// OrigTimestamp 100 and Timestamp 200, and a later UpdateTimestamp(300) keeps
        /// OrigTimestamp 100. If the starting Timestamp was 0, OrigTimestamp stays 0 and the next
        /// call captures again.
        /// </summary>
        public void UpdateTimestamp(long newTimestamp)
        {
            if (OrigTimestamp == 0)
            {
                OrigTimestamp = this.Timestamp;
            }

            Timestamp = newTimestamp;
        }

        /// <summary>
        /// Matches exact, case-sensitive names only; null, unknown or differently cased names all
        /// give PaymentTypeCard.
        /// </summary>
        public static int GetPaymentTypeByName(String paymentName)
        {
            int payment = PaymentTypeCard;
            if ("mastercard".Equals(paymentName))
            {
                payment = PaymentTypeMaster;
            }
            else if ("visa".Equals(paymentName))
            {
                payment = PaymentTypeVisa;
            }
            else if ("наличные".Equals(paymentName))
            {
                payment = PaymentTypeCash;
            }

            return payment;
        }

        /// <summary>
        /// Concatenates the timestamp digits, posId and the amount in hundredths, then keeps the
        /// first 20 characters. For example, timestamp 1700000000000, posId "12345" and amount 12.5
        /// give "1700000000000123451250" (22 characters), which is cut to "17000000000001234512". A
        /// null posId adds nothing.
        /// </summary>
        public static string GenerateNumber(long timestamp, double amount, string posId)
        {
            var number = Convert.ToString(timestamp);
            number += posId;
            // The cast truncates toward zero, so 12.5 becomes 1250 and any fraction of a hundredth
            // is dropped.
            number += Convert.ToString((long)(amount * 100));

            if (number.Length > MaxIdLength)
            {
                number = number.Substring(0, MaxIdLength);
            }

            // Runs after the length cut, so it never changes the length; each minus sign from a
            // negative timestamp or amount becomes a 0.
            number = number.Replace("-", "0");
            return number;
        }

        /// <summary>
        /// Renders the public properties as JSON through Json.NET.
        /// </summary>
        public override String ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Builds the outgoing map with fixed top-level keys. poskey starts as an empty string and
        /// is replaced only when PosExtId is set.
        /// </summary>
        public Dictionary<String, Object> ToDictionary()
        {
            var data = new Dictionary<String, Object>
                {
                    { "amount", Amount },
                    { "id", Number },
                    { "currency", Currency },
                    { "discount", Discount },
                    { "cashier", Cashier },
                    { "payment", Payment },
                    { "ts", Timestamp },
                    { "synth_pos_ext_id", SynthPosExtId },
                    { "poskey", ""}
                };

            // extId is present only when ExtId is non-empty.
            if (!String.IsNullOrEmpty(ExtId))
            {
                data.Add("extId", ExtId);
            }

            // Each position becomes a map with six fixed keys; barcode and extId are added only
            // when they are non-empty.
            List<Dictionary<String, Object>> positions = new List<Dictionary<String, Object>>();
            foreach (var position in Positions)
            {
                var pos = new Dictionary<String, Object>
                    {
                        { "name", position.Name },
                        { "count", position.Count },
                        { "total", position.Total },
                        { "discount", position.Discount },
                        { "category", position.Category },
                        { "seller", position.Seller }
                    };
                if (!String.IsNullOrEmpty(position.Barcode))
                {
                    pos.Add("barcode", position.Barcode);
                }

                if (!String.IsNullOrEmpty(position.ExtId))
                {
                    pos.Add("extId", position.ExtId);
                }

                positions.Add(pos);
            }

            data.Add("positions", positions);
            
            // Marks and attributes are added as name/value pairs only when their lists are
            // non-null, whereas the positions key is always present.
            if (Marks != null)
            {
                var marks = Marks.Select(model => new Dictionary<String, Object>
                {
                    {"name", model.Name},
                    {"value", model.Value}
                }).ToList();
                data.Add("marks", marks);
            }

            if (Attributes != null)
            {
                var attributes = Attributes.Select(model => new Dictionary<String, Object>
                {
                    {"name", model.Name},
                    {"value", model.Value}
                }).ToList();
                data.Add("attributes", attributes);
            }

            if (!String.IsNullOrEmpty(PosExtId))
            {
                // Overwrites the empty placeholder with the value looked up for PosExtId in the
                // POS profile.
                data["poskey"] = OtherDataModel.Instance.PosProfile.GetPublicKeyFromPosMap(PosExtId);
            }

            return data;
        }
    }
}
