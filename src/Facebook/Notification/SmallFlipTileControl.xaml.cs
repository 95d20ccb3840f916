/*
 * Small tile control whose DayOfWeek property reads and writes the text of its DayOfWeekText
 * element directly, with no stored copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Facebook.Notification
{
	public partial class SmallFlipTileControl : UserControl, ISmallTileEventUserControl
	{
		public SmallFlipTileControl()
		{
			InitializeComponent();
		}

		public string DayOfWeek
		{
			get
			{
				return this.DayOfWeekText.Text;
			}

			set
			{
				this.DayOfWeekText.Text = value;
			}
		}
	}
}
