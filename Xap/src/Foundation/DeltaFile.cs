using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.Communications;
namespace Xap.Foundation
{
  /// <summary>
  /// Parses a logger delta file into data blocks of float readings and event blocks of event
  /// stamps; a block is only kept if its header parses.
  /// </summary>
  public class DeltaFile
  {
    private List<DeltaDataBlock> m_dataBlocks = new List<DeltaDataBlock>();
    private List<DeltaEventBlock> m_eventBlocks = new List<DeltaEventBlock>();

    public DeltaFile(IEnumerable<byte> bytes)
    {
      // The file counts as valid only if at least one data or event block header parsed.
      IsValidFile = DecompressBytes(bytes.ToList());
    }
    
    public List<DeltaDataBlock> DataBlocks
    {
      get
      {
        return m_dataBlocks;
      }
    }

    public List<DeltaEventBlock> EventBlocks
    {
      get
      {
        return m_eventBlocks;
      }
    }

    public bool IsValidFile { get; set; }

    /// <summary>
    /// Packs a float into 21 bits: bit 20 is the sign, bits 14-19 a 6-bit exponent biased by 31,
    /// bits 0-13 the top 14 mantissa bits.
    /// </summary>
    public static uint EncodeToFloat21(float value)
    {
      uint to_return = 0;
      uint conv_val = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0); // store floating point value to uint to check for exponents and mantissa
      int exponent = (int)((((conv_val >> 23) & 0xFF) - 127)); // retrieve exponent value and adjust for bias
      if (exponent == -127) // 32bit value is zero or denormal
      {
        to_return = 0;
      }
      else
      {
        // Exponents below -30 fall back to a zero exponent field with the magnitude scaled into
        // the mantissa, matching the Exponent == 0 branch of CompressedTo32bitFloat.
        if (exponent < -30) // 32bit value has to-small-exponent, so it is stored with a zero exponent
        {
          if (value < 0.0)
              value = -value;
          value *= 17592186044416.0F; // 2^44
          to_return = ((uint)value);
        }
        else if (exponent > 31) // 32bit value has to-big-exponent, so we define it as the 21 bit MAX value
        {
          // All-ones exponent field with a zero mantissa; CompressedTo32bitFloat turns exponent
          // 0x3F into float.MaxValue.
          to_return  = 0xFC000;
        }
        else
        {
          // Example: 1.5f has exponent 0 and mantissa bit 22 set, giving (31 << 14) | 0x2000 =
          // 0x7E000.
          to_return = (uint)(exponent + 31) << 14; // We bring exponent value back to positive values with 31 bias
          to_return |= (conv_val >> 9) & 0x3FFF; // retrieve the mantissa only as unsigned integer
        }
      }
      // The sign comes from the raw bit, so -0.0 encodes as 0x100000.
      if ((conv_val & 0x80000000) != 0) // if 32bit value was sign, we sign the 21bit value
        to_return |= 0x100000;
      return (to_return);
    }

    /// <summary>
    /// Encodes a 32bit floating point value o a 21bit floating value representation in hex format
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string EncodeToFloat21Hex(float value)
    {
      uint cv = DeltaFile.EncodeToFloat21(value);
      // Keeps the low three bytes, reverses them to big-endian order and pads the top byte, so X6
      // prints six hex digits.
      List<byte> fhex = new List<byte>(BitConverter.GetBytes(cv)); // convert integer value to 4 byte array
      fhex.RemoveAt(3); // remove last element
      fhex.Reverse();
      fhex.Insert(3, 0);
      cv = BitConverter.ToUInt32(fhex.ToArray(), 0);
      return cv.ToString("X6");
    }

    /// <summary>
    /// Encodes a 32bit floating point value o a 21bit floating value representation in ASCII format
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string EncodeToFloat21ASCII(float value)
    {
      uint cv = DeltaFile.EncodeToFloat21(value);
      return Encoding.ASCII.GetString(BitConverter.GetBytes(cv));
    }

    public static float DecodeFloat(List<byte> data, int index)
    {
      uint dstr = DecodeValue(data, index, 3);

      return DeltaFile.CompressedTo32bitFloat(dstr);
    }

    /// <summary>
    /// Inverse of EncodeToFloat21; a zero exponent field means 2^-30 * mantissa / 16384, with no
    /// implicit leading one.
    /// </summary>
    public static float CompressedTo32bitFloat(uint compressedValue)
    {
      uint Exponent, Mantissa;
      float fValue;
      uint Sign = (compressedValue & 0x100000) >> 20; // mask to find sign
      Exponent = (compressedValue >> 14) & 0x3F;
      compressedValue = compressedValue & 0x3FFF;
      Mantissa = compressedValue;
      fValue = (float)Mantissa;
      if (Exponent == 0)
      {
        fValue = fValue * ((float)Math.Pow(2, (0 - 30)) / 16384.0f);
      }
      else
      {
        if (Exponent == 0x3F)
        {
          fValue = float.MaxValue;
        }
        else
        {
          fValue = ((float)Math.Pow(2, ((double)Exponent - 31)) * (1.0f + (float)(fValue / 16384.0f)));
        }
      }
      return (Sign == 0) ? fValue : -fValue;
    }

    /// <summary>
    /// Returns the value contained in a set 
    /// of data bytes as an uint.
    /// </summary>
    /// <remarks>
    /// Assumes the order of data bytes in the file is lsb to msb.
    /// Does not check that the data block is actually data
    /// </remarks>
    /// <param name="arBytes"></param>
    /// <param name="index"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    private static uint DecodeValue(List<byte> arBytes, int index, int count)
    {
      uint to_return = 0;

      // Data is parsed in reverse, from msb to lsb.
      for (int i = index + count - 1; i >= index; --i)
      {
        to_return <<= 7;

        // Bytes below 0x70 map from 0x30 upward to 0-63; higher bytes map from 0xB0 upward to 64
        // and above.
        if (arBytes[i] < 0x70) //5bit codes
          to_return |= (byte)(arBytes[i] - 0x30);
        else // 6bit codes
          to_return |= (byte)(arBytes[i] - 0xB0 + 0x40);
      }

      return to_return;
    }

    /// <summary>
    /// Walks the bytes once; the prefix byte of a header or footer switches between data and event
    /// mode, and the other non-CR/LF bytes are values for the current block.
    /// </summary>
    private bool DecompressBytes(List<byte> bytes)
    {
      DeltaDataBlock dataBlock = new DeltaDataBlock(new DataBlockHeader());
      DeltaEventBlock eventBlock = new DeltaEventBlock(new EventBlockHeader());
      bool isDataBlock = false;

      for (int i = 0; i < bytes.Count; ++i)
      {
        if (bytes[i] == dataBlock.Header.CommandPrefix[0])
        {
          dataBlock = new DeltaDataBlock(new DataBlockHeader());
          isDataBlock = true;
          // The header readers stop on the CR/LF after the header, so the checks below see that
          // byte first.
          i = RetrieveDataHeader(bytes, m_dataBlocks, dataBlock, i);
        }
        if (i < bytes.Count && (bytes[i] == dataBlock.Footer.CommandPrefix[0]))
        {
          i = RetrieveDataFooter(bytes, dataBlock, i);
        }
        if (i < bytes.Count && (bytes[i] == eventBlock.Header.CommandPrefix[0]))
        {
          eventBlock = new DeltaEventBlock(new EventBlockHeader());
          isDataBlock = false;
          i = RetrieveEventHeader(bytes, m_eventBlocks, eventBlock, i);
        }
        else if(i < bytes.Count && (bytes[i] != '\r' && bytes[i] != '\n')) // skip CR/LF
        {
          // data block values
          if (isDataBlock)
          {
              // Each data value is 3 encoded bytes; the loop increment adds the third.
              float val = DeltaFile.DecodeFloat(bytes, i);
              dataBlock.Values.Add(val);
              i += (4 - 2);
          }
          else // Event Block
          {
            // Each event is 4 encoded bytes: bit 27 is the state, bits 7-23 whole seconds and bits
            // 0-6 hundredths.
            uint longTime = DeltaFile.DecodeValue(bytes, i, 4);
            uint eventState = (longTime & 0x8000000) >> 27;
            uint prectime = (longTime & 0x7F); // hundredths of a second, added to the seconds
            float ticks = (float)prectime / 100.0f;
            float secs = (float)((longTime & 0xFFFF80) >> 7) + ticks;

            EventStamp stamp = new EventStamp(TimeSpan.FromSeconds(secs), (int)eventState);
            eventBlock.EventStamps.Add(stamp);
            i += (4 - 1);
          }
        }
      }
      return (m_eventBlocks.Count > 0 || m_dataBlocks.Count > 0);
    }
    
    private static int RetrieveEventHeader(List<byte> bytes, List<DeltaEventBlock> blocks, DeltaEventBlock eventBlock, int index)
    {
      index++; // ignore header prefix
      string s = BytesToString(bytes, ref index, new char[] { '\r', '\n' });
      if (eventBlock.Header.TryParse("\"=" + s + ",", true))
      {
        blocks.Add(eventBlock);
      }
      return index;
    }

    private static int RetrieveDataFooter(List<byte> bytes, DeltaDataBlock dataBlock, int index)
    {
      index++; // ignore header prefix
      string s = BytesToString(bytes, ref index, new char[] { '\r', '\n' });
      if (!dataBlock.Footer.TryParse("*=" + s + ",", true))
      {
       // A footer that fails to parse aborts the whole file, unlike a bad header, which only drops
       // its block.
       throw new Exception("Corrupt file footer, failed to parse!");
      }
      return index;
    }

    /// <summary>
    /// Reads one char per byte and stops at a termination char or at the end of the list; index is
    /// left on the terminator.
    /// </summary>
    public static string BytesToString(List<byte> bytes, ref int index, char[] terminationChars)
    {
      string c = string.Empty;
      while (index < bytes.Count && !terminationChars.Contains((char)bytes[index]))
      {
        c += Convert.ToChar(bytes[index]);
        index++;
      }
      return c;
    }

    /// <summary>
    /// No terminators, so the whole list is converted.
    /// </summary>
    public static string BytesToString(List<byte> bytes)
    {
      int dummyIndex = 0;
      return BytesToString(bytes, ref dummyIndex, new char[] { });
    }
    

    private static int RetrieveDataHeader(List<byte> bytes, List<DeltaDataBlock> blocks, DeltaDataBlock dataBlock, int index)
    {
      index++; // ignore header prefix
      string s = BytesToString(bytes, ref index, new char[] {'\r', '\n'});

      if (dataBlock.Header.TryParse("!=" + s, true))
      {
        blocks.Add(dataBlock);
      }

      return index;
    }
  
  }
}
