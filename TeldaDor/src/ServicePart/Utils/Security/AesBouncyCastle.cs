using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace TeldaDor.ServicePart.Utils.Security
{
  public class AesBouncyCastle
  {
    private readonly AesEngine _aesCipher = new AesEngine();
    private readonly PaddedBufferedBlockCipher _pbbc;
    private KeyParameter _key;

    public AesBouncyCastle()
    {
      _pbbc = new PaddedBufferedBlockCipher(_aesCipher);
    }

    public void SetKey(byte[] key)
    {
      _key = new KeyParameter(key);
    }

    public byte[] Encrypt(byte[] input)
    {
      return Processing(input, true);
    }

    public byte[] Decrypt(byte[] input)
    {
      return Processing(input, false);
    }

    private byte[] Processing(byte[] input, bool encrypt)
    {
      _pbbc.Init(encrypt, _key);

      var result = new byte[_pbbc.GetOutputSize(input.Length)];
      var processedLength = _pbbc.ProcessBytes(input, 0, input.Length, result, 0);
      processedLength += _pbbc.DoFinal(result, processedLength);

      if (processedLength < result.Length) Array.Resize(ref result, processedLength);
      return result;
    }
  }
}
