/*
 * Maps FB2 tree nodes to a visibility. Title items are visible and other values that are not
 * sections are collapsed. A section is visible only if it or a nested subsection has a title. As a
 * side effect, a section with no title of its own but titled descendants receives a placeholder
 * title.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;

namespace SectionConverters
{
    class SectionVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Base.FB2Library.Elements.SectionItem section = value as Base.FB2Library.Elements.SectionItem;
            if (section == null) {
                if (!(value is Base.FB2Library.Elements.TitleItem))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            Boolean hasTitle = HasTitle(section);

            // Once the placeholder is set, later calls find section.Title non-null and skip this
            // branch.
            if (section.Title == null & hasTitle)
            {
                Base.FB2Library.Elements.TitleItem title = new Base.FB2Library.Elements.TitleItem();
                title.TitleData.Add(new Base.FB2Library.Elements.ParagraphItem()
                {
                    ParagraphData = new List<Base.FB2Library.Elements.StyleType>() { new Base.FB2Library.Elements.SimpleText() { Text = "---" } }
                });
                section.Title = title;
            }

            return hasTitle ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A depth-first search that stops at the first titled section. An empty SubSections list
        /// gives false, and every subsection entry is cast to SectionItem.
        /// </summary>
        internal static bool HasTitle(Base.FB2Library.Elements.SectionItem section)
        {
            if (section.Title != null) return true;
            foreach (var item in section.SubSections)
            {
                if (HasTitle((Base.FB2Library.Elements.SectionItem)item))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
