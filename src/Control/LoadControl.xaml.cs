/*
 * WPF control that shows a line of text; UpdateText sets it through the control's Dispatcher, so
 * any thread may call it and waits until the UI thread has done it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ConfigurationManagement.Control
{
    /// <summary>
    /// LoadControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoadControl : UserControl
    {
        public LoadControl(string text)
        {
            InitializeComponent();
            txt.Text = text;
        }


        public void UpdateText(string text)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.txt.Text = text;
            });
        }

    }
}
