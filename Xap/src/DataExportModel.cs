namespace Xap
{
    using Valmebex.Data;
    using Valmebex.MVVM;
    using Valmebex.Utilities;
    using Navigator = Xap.Application.Nav;
    using System.Collections.Generic;
    using Xap.Application.Pages;
    using Xap.Application;



    /// <summary>
    /// The data export model is the code behind for the data export page.
    /// this contains information of the dataview and time values for
    /// each dataview logging function that is stored.
    /// </summary>
    public class DataExportModel : ViewModel
    {
        /// <summary>
        /// The dataview to be exported.
        /// </summary>
        private DView m_dataview;
        /// <summary>
        /// The dataview to be exported.
        /// </summary>
        public DView DataView
        {
            get
            {
                return m_dataview;
            }

        set
            {
                this.m_dataview = value;
                this.OnPropertyChanged(() => DataView);
            }
        }

        /// <summary>
        /// the time and value information for each logging function to
        /// be exported.
        /// </summary>
        private IEnumerable<TimeValue> m_timeValues;
        /// <summary>
        /// the time and value information for each logging function to
        /// be exported.
        /// </summary>
        public IEnumerable<TimeValue> Timevalues
        {
            get
            {
                return m_timeValues;
            }

            set
            {
                this.m_timeValues = value;
                this.OnPropertyChanged(() => Timevalues);
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DataExportModel"/> class.
        /// </summary>
        /// <param name="dataview">
        /// The dataview.
        /// </param>
        /// <param name="tvalues">
        /// The time values.
        /// </param>
        public DataExportModel(DView dataview, IEnumerable<TimeValue> tvalues)
        {
            // Values are held as given; the sequence is not copied here.
            this.DataView = dataview;
            this.Timevalues = tvalues;
        }

    }
}
