using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using TeldaDor.ServicePart.Models.Cheque;
using VelsaRo.SDK.Event;
using ProtoBuf;

namespace TeldaDor.ServicePart.Utils {
 internal class FormatUtils {
  public static byte[] SerializeListXml<T>(List<T> values) {
   var xmlFormat = new DataContractSerializer(typeof(List<T>));
   using (var ms = new MemoryStream()) {
    using (var gZipStream = new GZipStream(ms, CompressionMode.Compress))
     xmlFormat.WriteObject(gZipStream, values);
    return ms.ToArray();
   }
  }

  public static List<T> DeserializeListXml<T>(byte[] bytes) {
   if (bytes == null || bytes.Length == 0)
    return new List<T>();
   var xmlFormat = new DataContractSerializer(typeof(List<T>));
   using (var ms = new MemoryStream(bytes)) {
    using (var gZipStream = new GZipStream(ms, CompressionMode.Decompress))
     return xmlFormat.ReadObject(gZipStream) as List<T>;
   }
  }
  
  public static byte[] SerializeListProtobuf<T>(List<T> values) {
   using (var ms = new MemoryStream()) {
    using (var gZipStream = new GZipStream(ms, CompressionMode.Compress))
     Serializer.Serialize(gZipStream, values);
    return ms.ToArray();
   }
  }

  public static List<T> DeserializeListProtobuf<T>(byte[] bytes) {
   if (bytes == null || bytes.Length == 0)
    return new List<T>();
   using (var ms = new MemoryStream(bytes)) {
    using (var gZipStream = new GZipStream(ms, CompressionMode.Decompress))
     return Serializer.Deserialize<List<T>>(gZipStream);
   }
  }
  
  public static byte[] SerializePrefixedProtobuf<T>(T value) {
   using (var ms = new MemoryStream()) {
    Serializer.SerializeWithLengthPrefix(ms, value, PrefixStyle.Base128);
    return ms.ToArray();
   }
  }

  public static List<T> DeserializePrefixedProtobuf<T>(byte[] bytes) {
   var retVal = new List<T>();
   using (var ms = new MemoryStream(bytes)) {
    retVal.AddRange(Serializer.DeserializeItems<T>(ms, PrefixStyle.Base128, 0));
   }
   return retVal;
  }
  
  public static byte[] SerializeProtobuf<T>(T value) {
   using (var ms = new MemoryStream()) {
    Serializer.Serialize(ms, value);
    return ms.ToArray();
   }
  }

  public static T DeserializeProtobuf<T>(byte[] bytes) {
   using (var ms = new MemoryStream(bytes)) {
    return Serializer.Deserialize<T>(ms);
   }
  }

  public static void InitSerializers() {
   Serializer.PrepareSerializer<ExtendedGenericChequeModel>();
   Serializer.PrepareSerializer<EventModel>();
  }
 }
}
