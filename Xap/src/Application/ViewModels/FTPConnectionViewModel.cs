/*
 * View model for one FTP connection: address, username and password. Each setter stores the value,
 * re-validates it, and when that passes refreshes the display name as "user @ address". Edit opens
 * the edit page for this instance. TestCommand connects on a new thread and posts a success or
 * failure toast. Equality and hashing depend only on the three connection values.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Valmebex.Communications.FTP;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Xap.Foundation;
using Xap.Properties;
using System.Linq.Expressions;

namespace Xap.Application.ViewModels
{
  public class FTPConnectionViewModel : ViewModel
  {
    private RelayCommand m_Edit;
    public RelayCommand Edit
    {
      get { return m_Edit; }
      set { m_Edit = value; OnPropertyChanged(() => Edit); }
    }
    private RelayCommand m_TestCommand;
    public RelayCommand TestCommand
    {
      get { return m_TestCommand; }
      set { m_TestCommand = value; OnPropertyChanged(() => TestCommand); }
    }
    private string m_Username;
    public string Username
    {
      get { return m_Username; }
      set 
      { 
        m_Username = value; 
        // ValidateUsername and ValidatePassword always return true, so only an invalid Address
        // keeps the display name from refreshing.
        if(ValidateUsername()) UpdateDisplayName();
        OnPropertyChanged(() => Username);
      }
    }
    private string m_Address;
    public string Address
    {
      get { return m_Address; }
      set 
      {
        m_Address = value;
        if(ValidateAddress()) UpdateDisplayName();
        OnPropertyChanged(() => Address); 
      }
    }
    private string m_Password;
    public string Password
    {
      get { return m_Password; }
      set 
      { 
        m_Password = value;
        if (ValidatePassword()) UpdateDisplayName();
        OnPropertyChanged(() => Password); 
      }
    }

    public FTPConnectionViewModel()
    {
      Edit = new RelayCommand((p) => 
      {
        Nav.Service.NavigateTo(new Pages.EditFtpPage(this),true);
      });
      // Same test and toasts as RemoteDataReportConfig.TestFTPConnect, on its own thread.
      TestCommand = new RelayCommand((p) => new Thread(() =>
      {
        var client = new FtpClient(new FtpClientSettings(Address, new System.Net.NetworkCredential(Username, Password)));
        Mediator.PostMessage(MessageKeys.ShowToast, new Toast { DisplayName = client.Connect(0) ? Resources.sFTPTest_Success : Resources.sFTPTest_Fail });
      }).Start());
    }

    private bool ValidateUsername()
    {
      return true;
    }
    private bool ValidatePassword()
    {
      return true;
    }
    private bool ValidateAddress()
    {
      var prop = GetMemberNameFromExpression(() => Address);
      RemovePropertyErrors(prop);
      Uri uriResult = null;
      if (!Uri.TryCreate(m_Address, UriKind.Absolute, out uriResult))
      {
        AddError(prop, Resources.sValidationError_InvalidFTPAddress);
      }

      return uriResult != null;
    }

    public override bool Equals(object obj)
    {
      if (obj is FTPConnectionViewModel)
      {
        var vm = (FTPConnectionViewModel)obj;
        // Connections are equal when all three strings match. Other object types are compared by
        // the base implementation.
        return Address == vm.Address && vm.Username == Username && vm.Password == Password;
      }
      return base.Equals(obj);
    }
    public override int GetHashCode()
    {
      // Null is treated as empty before XOR-ing, so equal connections always produce equal hashes.
      return (Address ?? string.Empty).GetHashCode() ^ (Username ?? string.Empty).GetHashCode() ^ (Password ?? string.Empty).GetHashCode();
    }

    private void UpdateDisplayName()
    {
      this.DisplayName = string.Format("{0} @ {1}", Username, Address);
    }
  }
}
