/*
 * Extends the WPF-UI data grid so that a new items source rebuilds the columns from its first row.
 * Each ObservableCollection<ProStep> property on that row becomes one two-way text column per
 * step, headed by the step name and bound to that step's ItemPara.DisplayValue.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using TalvilioDBase;
using System.Windows.Data;

namespace DesktopApp.Views.UserControls.CustomControls
{
    public class ShinkoDataGrid : Wpf.Ui.Controls.DataGrid
    {
        public ShinkoDataGrid()
        {

        }
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // Handle the new items source
            if (newValue != null)
            {
                var enumerator = newValue.GetEnumerator();
                // A null or empty source leaves the existing columns as they are; only a source
                // with at least one row triggers the rebuild.
                if (enumerator.MoveNext())
                {
                    this.Columns.Clear(); // Be Carefull Clear，可能會拿掉 XAML 的 Columns
                    object firstItem = enumerator.Current;
                    // Columns come from the first row alone: its property types and the number of
                    // steps in its collection decide the columns for every row, and properties of
                    // other types add no column.
                    var properties = firstItem.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x=>x.CanRead);

                    foreach (var property in properties)
                    {
                        if (typeof(ObservableCollection<ProStep>) == property.PropertyType)
                        {
                            // Example: a property named Steps holding three steps gives paths
                            // Steps[0].ItemPara.DisplayValue through
                            // Steps[2].ItemPara.DisplayValue. Each binding updates the source on
                            // every keystroke, and the same star width shares the grid width
                            // evenly among these columns.
                            foreach (var (item, index) in (property.GetValue(firstItem) as ObservableCollection<ProStep>).Select((item, index) => (item, index)))
                            {
                                this.Columns.Add(new DataGridTextColumn
                                {
                                    Header = item.StepName,
                                    Binding = new Binding($"{property.Name}[{index}].ItemPara.DisplayValue"){ Mode=BindingMode.TwoWay,NotifyOnTargetUpdated=true,                                 
                                         UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                    },
                                    Width=new System.Windows.Controls.DataGridLength(50,DataGridLengthUnitType.Star),
                                });
                            }
                        }
                    }
                    
                }
            }
        }
    }

}
