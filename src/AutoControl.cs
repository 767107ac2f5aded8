/*
 * Holds one automatic-adjustment entry as a bindable object: each property setter stores the value
 * and raises a change notification under that property's own name, so bound views refresh.
 */
using GalaSoft.MvvmLight;

namespace SmartFlow
{
    /// <summary>
    /// 存储自动调节数据
    /// </summary>
    public class AutoControl : ViewModelBase
    {
        private int _iIndex = 0;
        private double dFS = 0.0;
        private double iTime = 0.0;

        /// <summary>
        /// The constructor assigns through the setters, so notifications fire at construction;
        /// _IIndex keeps its default of 0 until set.
        /// </summary>
        public AutoControl(double dFS,double iTime)
        {
            this.DFS = dFS;
            this.ITime = iTime;
        }
        public int _IIndex
        {
            get { return _iIndex; }
            set { _iIndex = value; RaisePropertyChanged("_IIndex"); }
        }

        public double DFS
        {
            get { return dFS; }
            set { dFS = value; RaisePropertyChanged("DFS"); }
        }

        public double ITime
        {
            get { return iTime; }
            set { iTime = value; RaisePropertyChanged("ITime"); }
        }



    }



}
