/*
 * Holds per-property display settings as plain get/set pairs over private fields: header text,
 * width, horizontal alignment, an integer-format flag, a sort path, a hidden flag, a combo-box
 * flag and an items source name.
 */
using System;

namespace FParser.Model
{
	/// <summary>
	/// Only properties can carry this attribute, and since AllowMultiple keeps its default of
	/// false, each property can carry at most one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DisplayStyleAttribute : Attribute
	{
		public DisplayStyleAttribute()
		{
		}

		public string Header
		{
			get
			{
				return header;
			}
			set
			{
				header = value;
			}
		}

		public double Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public System.Windows.HorizontalAlignment Align
		{
			get
			{
				return align;
			}
			set
			{
				align = value;
			}
		}

		public bool IsFormatInt
		{
			get
			{
				return isFormatInt;
			}
			set
			{
				isFormatInt = value;
			}
		}

		public string SortPath
		{
			get
			{
				return sortPath;
			}
			set
			{
				sortPath = value;
			}
		}

		public bool IsHidden
		{
			get
			{
				return isHidden;
			}
			set
			{
				isHidden = value;
			}
		}

		public bool IsComboBox
		{
			get
			{
				return isComboBox;
			}
			set
			{
				isComboBox = value;
			}
		}

		public string ItemsSource
		{
			get
			{
				return itemsSource;
			}
			set
			{
				itemsSource = value;
			}
		}

		private string header;

		private double width;

		private System.Windows.HorizontalAlignment align;

		private bool isFormatInt;

		private string sortPath;

		private bool isHidden;

		private bool isComboBox;

		private string itemsSource;
	}
}
