/*
 * Shows progress messages as colored lines in a rich text box, and can reveal a button whose click
 * raises CloseEvent with this control. AddTxt and SetBtnShow run their work through the
 * Dispatcher, so worker threads can call them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;

namespace ConfigurationManagement.Control
{
    /// <summary>
    /// ShowProcessControl.xaml 的交互逻辑
    /// </summary>
    public partial class ShowProcessControl : UserControl
    {
        public ShowProcessControl()
        {
            InitializeComponent();
           
        }

        

        /// <summary>
        /// Each call adds its own paragraph, so each message starts on a new line, then scrolls to
        /// keep the newest message in view.
        /// </summary>
        public void AddTxt(string txt, Color color)
        {
            // Invoke blocks the caller until the UI thread has run the action.
            this.Dispatcher.Invoke(() =>
            {
                Paragraph paragraph = new Paragraph();
                Run run = new Run(txt);
                paragraph.Inlines.Add(run);
                paragraph.Foreground = new SolidColorBrush(color);
                paragraph.LineHeight = 10;
                rtb.Document.Blocks.Add(paragraph);
                rtb.ScrollToEnd();
            });

        }

        public void SetBtnShow()
        {
            this.Dispatcher.Invoke(() =>
            {
                btn.Visibility = Visibility.Visible;
            });
         
        }

       
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // With no handler attached, the click does nothing.
            CloseEvent?.Invoke(this);
        }

        public event Action<ShowProcessControl> CloseEvent;
    }
}
