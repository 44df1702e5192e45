/*
 * Wraps a LoggingFunction for display, using its description as the display name. It raises
 * Logfuncselected on every IsSelected assignment, including deselection and assigning the same
 * value, so handlers should read IsSelected.
 */
using System;
using Valmebex.MVVM;
using Valmebex.Data;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.ComponentModel;

namespace Xap.Application.ViewModels
{
  public class LoggingFunctionViewmodel : ViewModel
  {
    public event EventHandler Logfuncselected;

    private bool m_IsSelected;
    public bool IsSelected
    {
      get { return m_IsSelected; }
      set 
      { m_IsSelected = value;
      OnPropertyChanged(() => IsSelected);
      OnLogfuncselected();
      }
    }

    public LoggingFunction LoggingFunction { get; private set; }

    public LoggingFunctionViewmodel(LoggingFunction loggingFunc)
    {
      DisplayName = loggingFunc.Description;
      LoggingFunction = loggingFunc;
    }

    /// <summary>
    /// Does nothing when there are no subscribers.
    /// </summary>
    public void OnLogfuncselected() {
        if (Logfuncselected != null)
            Logfuncselected(this, System.EventArgs.Empty);
    }
  }
}
