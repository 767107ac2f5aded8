/*
 * Holds one timestamped flow sample as a bindable object: the flow as given, a copy in ISCCMFlow
 * that is scaled unless the input is flagged SCCM, and the sample time with a short HH:mm:ss
 * label. Each setter raises a change notification under its own property name.
 */
using GalaSoft.MvvmLight;
using System;

namespace SmartFlow
{
    /// <summary>
    /// 存储流量和时间数据 采集传感器实时数据
    /// </summary>
    public class FlowData : ViewModelBase
    {
        private decimal iFlow = 0;
        private decimal iSCCMFlow = 0;

        private DateTime dtNowDate = DateTime.Now;
        private string strShortDate = "00:00:00";

        /// <summary>
        /// When bIsSCCM is false the flow is multiplied by 1000, so 1.5 becomes 1500 in ISCCMFlow
        /// while IFlow stays 1.5; decimal keeps this exact.
        /// </summary>
        public FlowData(decimal flow, bool bIsSCCM)
        {
            this.IFlow = flow;
            if(bIsSCCM)
                this.ISCCMFlow = flow;
            else
                this.ISCCMFlow = flow * 1000;
            this.DTNowDate = DateTime.Now;
            this._Str_ShortDate = DTNowDate.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Works like the constructor above but takes the sample time from the caller; for example,
        /// a time of 14:05:09 on any date gives the 24-hour label 14:05:09.
        /// </summary>
        public FlowData(decimal flow, bool bIsSCCM, DateTime dt)
        {
            this.IFlow = flow;
            if (bIsSCCM)
                this.ISCCMFlow = flow;
            else
                this.ISCCMFlow = flow * 1000;
            this.DTNowDate = dt;
            this._Str_ShortDate = DTNowDate.ToString("HH:mm:ss");
        }

        public decimal IFlow
        {
            get { return iFlow; }
            set { iFlow = value; RaisePropertyChanged("IFlow"); }
        }

        public Decimal ISCCMFlow
        {
            get { return iSCCMFlow; }
            set { iSCCMFlow = value; RaisePropertyChanged("ISCCMFlow"); }
        }

        public DateTime DTNowDate
        {
            get { return dtNowDate; }
            set { dtNowDate = value; RaisePropertyChanged("DTNowDate"); }
        }
        public string _Str_ShortDate
        {
            get { return strShortDate; }
            set { strShortDate = value; RaisePropertyChanged("_Str_ShortDate"); }
        }
    }
}
