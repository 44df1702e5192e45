/*
 * Wraps one logger channel so a view can bind to its enabled state, a description and a
 * configuration command. The channel and a modem flag are fixed at construction, and the display
 * name is taken from the channel index. Setting Enabled writes through to the channel
 * configuration. It then hands the channel, an interval and the modem flag to the analogue or
 * digital configuration page's SetIntervals.
 */
using System;
using System.ComponentModel;
using Valmebex.MVVM;
using Xap.Foundation;
using System.Windows.Controls;

namespace Xap.Application.Pages.Programming
{
  public class EnableChannelViewModel : ViewModel
  {
    private bool m_LoggerHasModem;
    public bool LoggerHasModem
    {
      get { return m_LoggerHasModem; }
      private set { m_LoggerHasModem = value; OnPropertyChanged(() => LoggerHasModem); }
    }

    public bool Enabled
    {
      get { return Channel.Configuration.Enabled.Value.Value; }
      // Enabling an analogue channel whose log interval is SESSION passes FIFTEEN_MIN instead. A
      // digital channel has its current log interval passed back on every change, whether enabling
      // or disabling. An analogue channel that is disabled, or that has a non-SESSION interval,
      // gets no call.
      set
      {
        Channel.Configuration.Enabled.Value = value;
        if (value && Channel is AnalogueChannel && ((AnalogueChannel)Channel).Configuration.LogInterval.Value == TimeInterval.SESSION)
          AnalogConfigPage.SetIntervals((Channel as AnalogueChannel), TimeInterval.FIFTEEN_MIN, LoggerHasModem);
        else if (Channel is DigitalChannel)
          DigitalConfigPage.SetIntervals((Channel as DigitalChannel), Channel.Configuration.LogInterval.Value, LoggerHasModem);

        OnPropertyChanged(() => Enabled);
      }
    }

    private Channel m_Channel;
    public Channel Channel
    {
      get { return m_Channel; }
      private set { m_Channel = value; OnPropertyChanged(() => Channel); }
    }

    private string m_Description;
    public string Description
    {
      get { return m_Description; }
      set { m_Description = value; OnPropertyChanged(() => Description); }
    }

    private RelayCommand m_ConfigCommand;
    public RelayCommand ConfigCommand
    {
      get { return m_ConfigCommand; }
      set { m_ConfigCommand = value; OnPropertyChanged(() => ConfigCommand); }
    }

    public EnableChannelViewModel(Channel channel, bool loggerHasModem)
      : base()
    {
      if (channel == null)
        throw new ArgumentNullException("channel");

      Channel = channel;
      LoggerHasModem = loggerHasModem;
      DisplayName = Channel.Index.DisplayName;
    }

    /// <summary>
    /// Raises Enabled without changing it, so bindings reread the value from the channel
    /// configuration.
    /// </summary>
    public void Update()
    {
      OnPropertyChanged(() => Enabled);
    }
  }
}
