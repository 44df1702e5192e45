using Valmebex.MVVM;
using Xap.Application.ViewModels;
using Xap.Properties;

namespace Xap.Application.Pages
{
    /// <summary>
    /// Edits one FTP connection of the settings page in place. Save keeps the edits (while the
    /// address is valid) and goes back; Cancel puts the values back as they were and goes back.
    /// </summary>
    public class EditFtpPage : Page
    {
        private readonly string m_Address;
        private readonly string m_Username;
        private readonly string m_Password;

        public FTPConnectionViewModel Connection { get; private set; }

        public RelayCommand SaveCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        public EditFtpPage(FTPConnectionViewModel connection)
        {
            DisplayName = Resources.sDefaultFTPDetails;
            Connection = connection;
            m_Address = connection.Address;
            m_Username = connection.Username;
            m_Password = connection.Password;

            SaveCommand = new RelayCommand(p => Nav.Service.NavigateBack(), p => Connection.ValidationOK);
            CancelCommand = new RelayCommand(p =>
            {
                Connection.Address = m_Address;
                Connection.Username = m_Username;
                Connection.Password = m_Password;
                Nav.Service.NavigateBack();
            });
        }
    }
}
