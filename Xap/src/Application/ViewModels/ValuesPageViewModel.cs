using Valmebex.MVVM;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// One page of the readings table of a data view.
    /// </summary>
    public class ValuesPageViewModel : ViewModel
    {
        private ContextCollection<TimeValue> m_Values;

        /// <summary>
        /// The rows of the page, oldest first.
        /// </summary>
        public ContextCollection<TimeValue> Values
        {
            get { return m_Values; }
            set { m_Values = value; OnPropertyChanged(() => Values); }
        }
    }
}
