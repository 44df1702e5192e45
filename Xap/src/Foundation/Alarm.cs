/*
 * Alarm holds the alarm configuration commands for one channel: a function, descriptions, and four
 * each of alarm, high-envelope and low-envelope profiles numbered 1 to 4. GetAllCommands lists the
 * commands to send and leaves out the profiles when ThresholdOnly is set. Clone builds a new alarm
 * for the same channel and copies state by writing commands as text and parsing that text back.
 * The extension flattens the profile values of an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;
namespace Xap.Foundation
{
  public class Alarm : ICloneable, ICommandProvider
  {
    public AlarmProfile[] AlarmProfiles { get; private set; }

    public AlarmProfile[] AlarmEnvelopesHigh { get; private set; }

    public AlarmProfile[] AlarmEnvelopesLow { get; private set; }

    public ChannelIndex ChannelIndex { get; private set; }

    public bool ThresholdOnly { get; set; }

    public AlarmFunction AlarmFunction { get; set; }

    public AlarmDescriptions AlarmDescriptions { get; set; }

    public Alarm(ChannelIndex index)
    {
      ChannelIndex = index;
      // Every array has exactly four slots, filled below; Clone's loop relies on that count.
      AlarmProfiles = new AlarmProfile[4];
      AlarmEnvelopesHigh = new AlarmProfile[4];
      AlarmEnvelopesLow = new AlarmProfile[4];

      for (int i = 0; i < 4; i++)
      {
        AlarmProfiles[i] = new AlarmProfile(ProfileType.AlarmProfile, i + 1, index, Float21DataType.HexCharacters);
        AlarmEnvelopesHigh[i] = new AlarmProfile(ProfileType.HighEnvelopeProfile, i + 1, index, Float21DataType.HexCharacters);
        AlarmEnvelopesLow[i] = new AlarmProfile(ProfileType.LowEnvelopeProfile, i + 1, index, Float21DataType.HexCharacters);
      }

      AlarmFunction = new AlarmFunction(index);
      AlarmDescriptions = new AlarmDescriptions(index);
    }

    public IEnumerable<XapCommand> GetAllCommands()
    {
      var list = new List<XapCommand>() { AlarmFunction, AlarmDescriptions };
      // Order is function, descriptions, then the profiles. ThresholdOnly drops the 12 profile
      // commands, giving 2 commands instead of 14.
      if (!ThresholdOnly)
      {
        list.AddRange(AlarmProfiles);
        list.AddRange(AlarmEnvelopesHigh);
        list.AddRange(AlarmEnvelopesLow);
      }

      return list;
   }


    public IEnumerable<XapCommand> GetCommands(CommandProviderArgs args)
    {
      // The arguments are ignored; the same list is always returned.
      return GetAllCommands();
    }

    public object Clone()
    {
      var newAlarm = new Alarm(ChannelIndex);
      // Only the function and the twelve profiles are carried over. Each one is written in Normal
      // format and parsed into the new alarm's fresh command.
      newAlarm.AlarmFunction.Parse(this.AlarmFunction.ToString(CommandFormat.Normal),true);
      
      for (int i = 0; i < 4; i++)
      {
        newAlarm.AlarmProfiles[i].Parse(this.AlarmProfiles[i].ToString(CommandFormat.Normal), true);
        newAlarm.AlarmEnvelopesHigh[i].Parse(this.AlarmEnvelopesHigh[i].ToString(CommandFormat.Normal), true);
        newAlarm.AlarmEnvelopesLow[i].Parse(this.AlarmEnvelopesLow[i].ToString(CommandFormat.Normal), true);
      }

      return newAlarm;
    }

  }

  public static class AlarmExtension
  {
    /// <summary>
    /// Values come out profile by profile in array order; an empty array gives an empty result.
    /// </summary>
    public static FieldNullableFloat21[] GetProfileValues(this AlarmProfile[] array)
    {
      var list = new List<FieldNullableFloat21>();
      foreach (var profile in array)
      {
        foreach (var value in profile.ProfileValues)
        {
          list.Add(value);
        }
      }
      return list.ToArray<FieldNullableFloat21>();
    }
  }

}
