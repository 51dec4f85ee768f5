/*
 * Control that shows a message with a button; clicking it raises CloseEvent with this control, and
 * the subscriber decides how to remove it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ConfigurationManagement.Control
{
	/// <summary>
	/// ShowControl.xaml 的交互逻辑
	/// </summary>
	public partial class ShowControl : UserControl
	{

		public event Action<UserControl> CloseEvent;

		public ShowControl(string str)
		{
			InitializeComponent();
			txt.Text = str;

		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			CloseEvent?.Invoke(this);
		}
	}
}
