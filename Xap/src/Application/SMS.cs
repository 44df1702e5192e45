/*
 * Connects the application to an SMS gateway and turns received inbox messages into site data.
 * Messages arrive two ways: a one-off fetch queued by Start, and events the client raises. Both
 * feed ProcessMessages, which groups messages by sender number, finds or creates a site, and saves
 * decoded readings, totalisers or alarms to the database. The lazily created static client and the
 * database batch share one ReaderWriterLockSlim. A SettingsChanged message triggers Restart, which
 * stops the client, drops it and starts a new one built from the current host and port.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valmebex.Utilities;
using Valmebex.MVVM.Messaging;
using Valmebex.ATSMS.Remote;
using Valmebex.ATSMS.Remote.Client;
using Valmebex.ATSMS.Remote.SMS;
using Valmebex.Data;
using System.Threading;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Valmebex.ATSMS.Remote.Commands;

namespace Xap.Application
{
  public class SMS
  {
    const string TAG = "SMS";

    /// <summary>
    /// Prefix written into the xPath filter through the {0} slot in GetMessages.
    /// </summary>
    const string m_XPathLoggerType = "LoggerType =";

    /// <summary>
    /// Backing field for Client; Restart sets it to null under the write lock so the next read
    /// builds a fresh client.
    /// </summary>
    static SMSClient client;
    static SMSClient Client
    {
      get
      { 
        // Only one thread can hold the upgradeable read lock, so the null check and the creation
        // cannot interleave and two clients are never built at once; it may step up to the write
        // lock here.
        padlock.EnterUpgradeableReadLock();
        try
        {
        if (client == null)
        {
          try
          {
            padlock.EnterWriteLock();
            client = CreateSMSClient();
          }
          finally
          {
            padlock.ExitWriteLock();
          }
        }
        }
        finally
        {
          padlock.ExitUpgradeableReadLock();
        }
        return client; }
    }

    /// <summary>
    /// Host and port are read at creation time, so a client built after Restart uses the new
    /// settings; each client gets a unique name from a new GUID.
    /// </summary>
    static SMSClient CreateSMSClient()
    {
      return new SMSClient(Settings.Current.SMS.Host,
            Settings.Current.SMS.Port,
            "XapDesktop " + Guid.NewGuid());
    }

    /// <summary>
    /// Uses the default no-recursion policy, so a thread holding the write lock must not read
    /// Client; ProcessMessages reports statuses only after releasing it.
    /// </summary>
    static ReaderWriterLockSlim padlock = new ReaderWriterLockSlim();

    /// <summary>
    /// Runs on first use of SMS, so restarting on settings changes is wired up before Start does
    /// any work.
    /// </summary>
    static SMS()
    {
      Mediator.Register(MessageKeys.SettingsChanged, Restart);
    }

    /// <summary>
    /// Returns without doing anything when UseSMS is off. The subscribe item and the fetch item run
    /// on separate pool threads with no ordering between them.
    /// </summary>
    public static void Start()
    {
      if (!Settings.Current.UseSMS)
        return;

      // Exceptions are caught inside the work item because an unhandled exception on a pool thread
      // would end the process.
      ThreadPool.QueueUserWorkItem((p) =>
      {
        try
        {
          Client.CreateRemoteObjects();
          Client.SMSMessage += Client_SMSMessage;
          Client.SMSMessages += Client_SMSMessages;
        }
        catch (Exception ex)
        {
          Log.Error(TAG,"Failed to start SMS.");
          Log.Error(TAG, ex);
        }
      });

      ThreadPool.QueueUserWorkItem(GetMessages);
    }

    /// <summary>
    /// Reading Client here creates a client if none exists yet, so Stop then releases objects on a
    /// fresh instance.
    /// </summary>
    public static void Stop()
    {
      try
      {
        Client.ReleaseRemoteObjects();
      }
      catch (Exception ex)
      {
        Log.Error(TAG, "Failed to stop SMS.");
        Log.Error(TAG, ex);
      }
    }

    /// <summary>
    /// The one-second pause sits between releasing and recreating remote objects; the client is
    /// dropped so Start builds one for the current host and port. Exceptions are logged, not
    /// rethrown, so a settings change never fails because of SMS.
    /// </summary>
    public static void Restart()
    {
      Log.Message(TAG,"Restarting SMS");
      try
      {
        Stop();
        padlock.EnterWriteLock();
        client = null;
        padlock.ExitWriteLock();
        System.Threading.Thread.Sleep(1000);
        Start();
      }
      catch (Exception ex)
      {
        Log.Error(TAG, "Failed to restart SMS.");
        Log.Error(TAG, ex);
      }
    }


    /// <summary>
    /// The state argument is unused. The page asks for page 1 with int.MaxValue items, newest
    /// first, so one call returns every matching inbox message.
    /// </summary>
    private static void GetMessages(object state)
    {
      var loggers = "LoggerType = \"Delta Series\"" +
            "or LoggerType = \"XiLog.WMR\"" +
            "or LoggerType = \"XiLog\"";

      PageInfo pageInfo = new PageInfo(
        ATSMSMessage.MessageType.Inbox,
        1,
        int.MaxValue,
        PageInfo.SortBy.DateTimeDescending,
        true);

      // The logger-type clauses are wrapped in parentheses and ANDed with Status equal to
      // Received, so messages already moved to another status are not returned.
      var xPath = "(" + loggers
        + string.Format(" or {0}\"{1}\" or {0}\"{2}\") and Status = \"{3}\"",
        m_XPathLoggerType,
        "\r\n    ",
        "",
        ATSMSMessage.MessageStatus.Received); ;

      try
      {
      var messages = Client.GetMessagesSync(pageInfo, xPath);
      if (messages != null)
      {
        ProcessMessages(messages);
      }
      }
      catch (Exception ex)
      {
        Log.Error(TAG, "Failed to get SMS messages.");
        Log.Error(TAG, ex);
      }
    }


    /// <summary>
    /// Holds the write lock for the whole batch so pushed messages and the startup fetch never
    /// write to the database at the same time. The lock is released even if an exception escapes.
    /// The gateway holds its own copies: once the lock is released (Client takes it too) it is told
    /// the status each handled message was given, so they are not fetched again.
    /// </summary>
    static void ProcessMessages(IEnumerable<ATSMSMessage> messages)
    {
      var handled = new List<ATSMSMessage>();
      padlock.EnterWriteLock();
      try
      {
      using (var context = Foundation.Database.GetNewAdapter())
      {
        Log.Message(TAG, string.Format("{0} messages received.", messages.Count()));

        // Only Received messages are kept. Sorting by time before grouping keeps each phone
        // number's messages oldest first, because grouping preserves element order.
        var messageGroup = from msg in messages
               where msg.Status == ATSMSMessage.MessageStatus.Received
               orderby msg.DateTime
               group msg by msg.PhoneNumber;
        foreach (var group in messageGroup)
        {
          var site = FindSiteByPhoneNumber(group.Key, true, context);

          if(site == null)
            continue;

          foreach (var sms in group)
          {
            // A message is added to handled before it is decoded, so its status is reported
            // whatever branch it takes. Only binary responses become Processed; alarms and
            // unrecognised texts are reported as Processing.
            handled.Add(sms);
            sms.Status = ATSMSMessage.MessageStatus.Processing;
            if (SMSParser.IsBinaryResponse(sms.Message))
            {
              var list = SMSParser.DecodeSMS(sms.GetBinaryMessage());
              list.ForEach(x => SaveSMSData(site, x, context));
              sms.Status = ATSMSMessage.MessageStatus.Processed;
            }
            else if (SMSParser.IsAlarmResponse(sms.Message))
            {
              // Exceptions from SaveAlarmData are not caught here. They leave after the lock is
              // released, skip the rest of the batch, and no statuses are sent.
              SaveAlarmData(site, sms, context);
            }
          }
        }
      }
      }
      finally
      {
        padlock.ExitWriteLock();
      }
      // One SMSStatusChanged call per distinct status: for example, 3 binary and 1 alarm message
      // give a Processed call with 3 items and a Processing call with 1.
      foreach (var status in handled.GroupBy(sms => sms.Status))
        Client.SMSStatusChanged(ATSMSMessage.MessageType.Inbox, status.ToList(), status.Key);
    }

    /// <summary>
    /// With createIfNotExists set, an unknown number gets a new site named "Xap" that is saved at
    /// once, so later lookups in the same batch find it.
    /// </summary>
    static Site FindSiteByPhoneNumber(string phoneNumber, bool createIfNotExists, IDBAdapter context)
    {
      var site = context.GetSiteByPhoneNumber(phoneNumber);
      if (site == null)
      {
        if (createIfNotExists)
        {
          Log.Message(TAG, string.Format("Site not found, creating new site. {0}", phoneNumber));
          site = new Site(phoneNumber, "Xap")
          {
            PhoneNumber = phoneNumber
          };
          context.SaveItem(site, false);
        }
      }
      return site;
    }

    /// <summary>
    /// Returns silently when the text does not decode to an alarm. NewAlarm is posted only after a
    /// successful save.
    /// </summary>
    private static void SaveAlarmData(Site site, ATSMSMessage message, IDBAdapter context)
    {
      Log.Message(TAG, string.Format("Saving alarm from {0}: {1}", site.PhoneNumber, message.Message));
      var alarm = SMSParser.DecodeAlarm(message.Message);
      if (alarm == null) return;
      alarm.ParentSite = site;
      if (context.SaveItem(alarm))
      {
        Mediator.PostMessage(
          MessageKeys.NewAlarm,
          new EventArgs.NewAlarmEventArgs() { Alarm = alarm });
      }
      else
      {
        Log.Error(TAG,"Alarm not saved");
      }
    }

    /// <summary>
    /// Returns when there are no values. The Normalised logging function is matched by site,
    /// channel number as text and channel type, and is created when missing.
    /// </summary>
    private static void SaveSMSData(Site site, SMSParser._10BitMessage message, IDBAdapter context)
    {
      if (message.DataValues.Length == 0) return;
      try
      {
        Log.Message(TAG, string.Format("Saving SMS data from {0}", site.PhoneNumber));

        var loggingFunction =
          context.FindLoggingFunction(site, 
                    message.ChannelNumber.ToString(),
                    message.ChannelType, 
                    ReadingsTypeEnum.Normalised);

        if (loggingFunction == null)
        {
          Log.Message(TAG, string.Format("Creating new logging function {0} {1} {2} {3}.",
              message.Interval,
              message.ChannelUnits,
              ReadingsTypeEnum.Normalised,
              message.ChannelType
              ));
          loggingFunction = new LoggingFunction(
            message.ChannelType,
            message.ChannelUnits,
            message.ChannelNumber.ToString(),
            ReadingsTypeEnum.Normalised)
          {
            ParentSite = site
          };
        }

        //append data to loggingFunction
        var times = new List<DateTime>();
        for (int i = 0; i < message.DataValues.Count(); i++)
        {
          // Value i is stamped TimeStamp plus i intervals; for example, 10:00 with a 15-minute
          // interval and 3 values gives 10:00, 10:15 and 10:30.
          var ticks = message.TimeStamp.Ticks + (message.Interval.ToTimeSpan().Ticks * i);
          times.Add(new DateTime(ticks));
        }
        // Values are converted from the message's channel units to the function's unit index, and
        // NaN becomes null so it is stored as a missing reading.
        var values = Unit.ConvertUnits(message.DataValues,
          message.ChannelUnits,
          loggingFunction.UnitsIndex).ToList();
        var nullableValues = values.Select(x => 
        {
          if(!double.IsNaN(x))
            return new double?(x);
          return null;
        }).ToList();

        loggingFunction.AddData(nullableValues, times);
        if (context.SaveItem(loggingFunction, true))
        {
          Mediator.PostMessage(
            MessageKeys.NewData,
            new EventArgs.NewDataEventArgs() { LoggingFunction = loggingFunction });
        }
        else
        {
          Log.Error(TAG, "Failed to save SMS data");
        }

        
        
        if (message.HasTotaliser)
        {
          Log.Message(TAG, "Saving totaliser.");
          // do the totaliser as well.
          var totaliserFunction =
          context.FindLoggingFunction(site,
                    message.ChannelNumber.ToString(),
                    message.ChannelType,
                    ReadingsTypeEnum.Total);

          if (totaliserFunction == null)
          {
            Log.Message(TAG, string.Format("Creating new logging function {0} {1} {2} {3}.",
                message.Interval,
                message.TotaliserUnits,
                ReadingsTypeEnum.Total,
                message.ChannelType
                ));
            totaliserFunction = new LoggingFunction(
              message.ChannelType,
              message.TotaliserUnits,
              message.ChannelNumber.ToString(),
              ReadingsTypeEnum.Total)
            {
              ParentSite = site
            };
          }
          // The single totaliser value takes the last reading time, for example 10:30 above. times
          // is never empty here because of the length check at the top.
          totaliserFunction.AddData(new double?[] { message.TotaliserValue }, new[] { times.Last() });
          if (context.SaveItem(totaliserFunction, true))
          {
            Mediator.PostMessage(
              MessageKeys.NewData,
              new EventArgs.NewDataEventArgs() { LoggingFunction = totaliserFunction });
          }
          else
          {
            Log.Error(TAG, "Failed to save SMS totaliser data");
          }
        }
        
      }
      catch (Exception ex)
      {
        // Every exception is logged and swallowed, so one bad decoded block does not stop the
        // other blocks of the same message from being saved.
        Log.Error(TAG, "Failed to save SMS data");
        Log.Error(TAG, ex);
      }
    }

    /// <summary>
    /// The message type is ignored. The call blocks while another batch holds the write lock.
    /// </summary>
    static void Client_SMSMessage(ATSMSMessage.MessageType type, ATSMSMessage msg)
    {
      ProcessMessages(new ATSMSMessage[] { msg });
    }

    /// <summary>
    /// The type and total count are ignored, and the whole list goes through ProcessMessages as one
    /// batch.
    /// </summary>
    static void Client_SMSMessages(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, int intTotalMessages)
    {
      ProcessMessages(msgs);
    }
  }
}
