/*
 * A percent-list entry whose shown text is a fixed caption instead of the value followed by a
 * percent sign.
 */
using PercentModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

#pragma warning disable CS0108
namespace ChooseItems
{
    class ZoomCustomItem : PercentValueModel
    {
        public override string Display
        {
            get
            {
                return "Выбрать...";
            }
        }
    }
}
#pragma warning restore CS0108
