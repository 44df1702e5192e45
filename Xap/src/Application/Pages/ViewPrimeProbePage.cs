/*
 * Shows the details of one PrimeProbe device. The constructor builds a PrimeProbe2ViewModel for
 * it. Each time the page is navigated to, fresh data is read from the device and loaded into that
 * view model before the base navigation runs.
 */
using Xap.Foundation.Communications;
using System.Threading;
using Xap.Application.ViewModels;

namespace Xap.Application.Pages
{
    public class ViewPrimeProbePage : Page
    {
        private static string TAG = "View PrimeProbe 2 Page";
        public PrimeProbeDevice Device { get; private set; }
        private PrimeProbe2ViewModel m_PrimeProbeDetails;

        public PrimeProbe2ViewModel PrimeProbeDetails
        {
            get { return m_PrimeProbeDetails; }
            set
            {
                m_PrimeProbeDetails = value;
                OnPropertyChanged(() => PrimeProbeDetails);
            }
        }
        public ViewPrimeProbePage(SynchronizationContext context, PrimeProbeDevice device)
        {
            PrimeProbeDetails = new PrimeProbe2ViewModel(device, context);
            Device = device;
        }

        public override void OnNavigateTo()
        {
            // Reads from the device on every visit, so the view reflects its current values.
            PrimeProbeData data = Device.GetDataFromDevice();

            m_PrimeProbeDetails.PopulateValues(data);
            base.OnNavigateTo();
        }

        public override void OnNavigateAway()
        {
            base.OnNavigateAway();
        }

    }
}
