// Stand-in for the commercial DevExpress WPF chart control, which no package registry here serves.
// It holds only what Page_InOneGraphics uses, keeps the series it is given and draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// 图表控件：只保存图表区
    /// </summary>
    public class ChartControl : Control
    {
        public XYDiagram2D Diagram { get; set; }
    }

    /// <summary>
    /// 二维图表区：保存曲线
    /// </summary>
    public class XYDiagram2D
    {
        public ObservableCollection<LineSeries2D> Series { get; } = new ObservableCollection<LineSeries2D>();
    }

    /// <summary>
    /// 折线：数据源与绑定字段
    /// </summary>
    public class LineSeries2D
    {
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; }
        public string ValueDataMember { get; set; }
        public ScaleType ArgumentScaleType { get; set; }
        public SolidColorBrush Brush { get; set; }
        public LineStyle LineStyle { get; set; }
    }

    public class LineStyle
    {
        public int Thickness { get; set; }
    }

    public enum ScaleType
    {
        Qualitative
    }

    public class XYDiagram2DScrollEventArgs : EventArgs
    {
    }
}
