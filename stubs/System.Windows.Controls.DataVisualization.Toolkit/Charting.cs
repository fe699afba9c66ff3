// Stand-in for the WPF charting toolkit (System.Windows.Controls.DataVisualization.Toolkit), which
// no registry serves. It draws no chart: a Chart lists its series, and each series lists its items
// as text, "independent value: dependent value", read through IndependentValuePath and
// DependentValuePath. Only the members the program's views set are here.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization.Charting
{
    [ContentProperty("Series")]
    public class Chart : ItemsControl
    {
        public IList Series
        {
            get { return Items; }
        }
    }

    public abstract class DataPointSeries : ItemsControl
    {
        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TextBlock();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            ((TextBlock)element).Text = valueOf(item, IndependentValuePath) + ": " + valueOf(item, DependentValuePath);
        }

        private static object valueOf(object item, string path)
        {
            var property = path == null ? null : item.GetType().GetProperty(path);
            return property == null ? item : property.GetValue(item, null);
        }
    }

    public class PieSeries : DataPointSeries
    {
    }

    public class ColumnSeries : DataPointSeries
    {
    }
}
