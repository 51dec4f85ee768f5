/*
 * Runs a WPF window that configures a device over a serial port. The user picks port settings and
 * connects; the window wakes the device, asks for its type, and then reads its settings by sending
 * a list of query packages one after another. Replies arrive in Service_RcvEvent, which decodes
 * each frame into DevBaseInfo and, while IsAllowSync is set, copies the same value into the
 * editable PCBaseInfo. Writing compares PCBaseInfo with DevBaseInfo and sends only the fields that
 * differ. A background loop sends a periodic request every ten seconds while IsSendRealTimePackage
 * is set, and batch operations clear that flag until they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

namespace ConfigurationManagement
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Index passed to GetWindowLong/SetWindowLong to read or replace the window style.
        /// WS_MAXIMIZEBOX is the style bit that puts a maximize button on the caption.
        /// </summary>
        const int GWL_STYLE = -16;    
        const int WS_MAXIMIZEBOX = 0x10000;
        /// <summary>
        /// Win32 imports used only by Window_SourceInitialized to edit the native style word of
        /// this window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// Runs once the native handle exists, which is the earliest point the Win32 style can be
        /// changed. The mask value &amp; ~0x10000 keeps every other style bit and clears only the
        /// maximize-box bit, so the caption shows no maximize button.
        /// </summary>
        void Window_SourceInitialized(object sender, EventArgs e)
        {
            var handle = new System.Windows.Interop.WindowInteropHelper(sender as Window).Handle;
            var value = GetWindowLong(handle, GWL_STYLE);
            SetWindowLong(handle, GWL_STYLE, value & ~WS_MAXIMIZEBOX);
            // Removing the button does not stop a caption double-click from maximizing. The hook
            // therefore routes every native message through WndProc first so that this one gesture
            // can be swallowed.
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(handle);
            source.AddHook(WndProc);
        }
        #region 屏蔽窗口最大化
        private const int WM_NCLBUTTONDBLCLK = 0x00A3;
        /// <summary>
        /// Sets handled for WM_NCLBUTTONDBLCLK, a double-click in the non-client area such as the
        /// caption, so neither WPF nor the default window procedure maximizes the window. For any
        /// other message handled stays false, the returned zero is ignored, and normal processing
        /// continues.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                //做一些事情，如给下面的Handled变量复制，终止窗体消息传递的继续。
                handled = true;
            }
            return IntPtr.Zero;
        }
        #endregion
        /// <summary>
        /// Holds the view model bound as DataContext. The connect callback replaces it wholesale,
        /// and every handler reads this field at the time it runs, so no handler should keep its
        /// own reference to an older instance.
        /// </summary>
        private MainWindowViewModel viewModel = null;
        /// <summary>
        /// Stays null until the first connect attempt. The poll loop, the read/write batches and
        /// the test buttons all use whichever instance is current, and disconnecting closes it
        /// without clearing the field.
        /// </summary>
        Library.SerialPortService service = null;
        /// <summary>
        /// Gates the ten-second poll loop. Set after a successful read, then cleared at the start
        /// of each batch or test and set again when that batch ends, so the poll is paused for the
        /// whole of a batch.
        /// </summary>
        bool IsSendRealTimePackage = false;
        /// <summary>
        /// When true, Service_RcvEvent writes each decoded value into PCBaseInfo as well as
        /// DevBaseInfo, overwriting what the user has typed. Writing clears it so that replies
        /// update only the device-side copy; reading and reset set it again.
        /// </summary>
        bool IsAllowSync = false;
        /// <summary>
        /// Type code reported by the device, taken from the first data byte of the type reply. It
        /// is 0 until that reply arrives. It chooses the query list, the visible panels and the
        /// poll, and it is sent inside several write payloads.
        /// </summary>
        byte devType = 0;
        public MainWindow()
        {
            InitializeComponent();
            // SourceInitialized fires after InitializeComponent but before the window is shown, so
            // subscribing here is early enough for the style change and the message hook.
            SourceInitialized += Window_SourceInitialized;
            // Reuses the refresh-button handler to fill cb1 with the current port names and select
            // the first one. The sender and event args are never read there, so passing null
            // works.
            Button_Click(null, null);
            // cb2 to cb5 get the baud, data-bit, parity and stop-bit lists that Button_Click_1
            // later reads back through SelectedValue.
            cb2.ItemsSource=Tool.SerialPortHelper.GetAllBaudRate();
            cb3.ItemsSource=Tool.SerialPortHelper.GetAllDataBit();
            cb4.ItemsSource=Tool.SerialPortHelper.GetAllParityName();
            cb5.ItemsSource= Tool.SerialPortHelper.GetAllStopBit();

            // The xcb lists come from the same helpers but get no default selection here; their
            // values come through bindings, not from code in this class.
            xcb2.ItemsSource=Tool.SerialPortHelper.GetAllBaudRate();
            xcb3.ItemsSource=Tool.SerialPortHelper.GetAllDataBit();
            xcb5.ItemsSource=Tool.SerialPortHelper.GetAllParityName();
            xcb4.ItemsSource= Tool.SerialPortHelper.GetAllStopBit();

            xcb211.ItemsSource = Tool.SerialPortHelper.GetAllBaudRate();
            xcb311.ItemsSource = Tool.SerialPortHelper.GetAllDataBit();
            xcb511.ItemsSource = Tool.SerialPortHelper.GetAllParityName();
            xcb411.ItemsSource = Tool.SerialPortHelper.GetAllStopBit();

            // Fixed choices 7 to 12 for sf, matching the range of values the SF field holds.
            sf.ItemsSource = new List<int>() {7,8,9,10,11,12 };

            // SelectedValue selects an item only when an entry Equals the given value. The boxed
            // types must therefore match the lists (int 115200, string "None"), and Button_Click_1
            // casts the selections back to int and string.
            cb2.SelectedValue = 115200;
            cb3.SelectedValue = 8;
            cb4.SelectedValue = "None";
            cb5.SelectedValue = 1;

            // First view model, so the window can bind before any device is connected. The connect
            // callback builds an identical one again.
            viewModel = new MainWindowViewModel();
            // Eight script entries are made for each side, titled with the script prefix plus 1 to
            // 8. btn_485test_Click finds the last enabled script by comparing against exactly
            // these titles, and the reply handlers index the lists 0 to 7.
            for (int i = 0; i < 8; i++)
            {
                viewModel.DevBaseInfo.ScriptInfoList.Add(new ScriptInfo() { ScriptTitle = "脚本" + (i + 1) });
                viewModel.PCBaseInfo.ScriptInfoList.Add(new ScriptInfo() { ScriptTitle = "脚本" + (i + 1) });
                viewModel.DevBaseInfo.ScriptInfoList.CollectionChanged += DevScriptInfoList_CollectionChanged;
                viewModel.PCBaseInfo.ScriptInfoList.CollectionChanged += PCScriptInfoList_CollectionChanged;
                // ToList takes a snapshot of the entries present at that moment, so only those
                // items get the PropertyChanged handler; an entry added later would not update the
                // JSON string on its own edits.
                viewModel.DevBaseInfo.ScriptInfoList.ToList().ForEach(x => x.PropertyChanged += DevScriptInfo_PropertyChanged);
                viewModel.PCBaseInfo.ScriptInfoList.ToList().ForEach(x => x.PropertyChanged += PCScriptInfo_PropertyChanged);
            }
            // Endless background poll on a thread-pool thread. Each pass checks the flags and the
            // device type and then sleeps for ten seconds, so a state change can take up to ten
            // seconds to have an effect.
            Task.Run(() =>
            {
                while(true)
                {
                    // Polls only while connected (IsNoStart false), after the initial read has set
                    // IsSendRealTimePackage, and only for type codes 1 to 6. A DTU/RTU type or the
                    // starting 0 never triggers a send.
                    if (!viewModel.IsNoStart && IsSendRealTimePackage && devType >= 1 && devType <= 6)
                    {
                        try
                        {
                            // Frame 0x02 carrying the byte 'T' followed by the device type. Any
                            // exception, such as a port that was just closed, is swallowed so the
                            // loop keeps running instead of ending the task.
                            service.Send(new Library.Package.Package(0x02, new byte[] { (byte)'T', devType }));
                        }
                        catch { }

                    }
                    System.Threading.Thread.Sleep(10000);
                }
                
            });
            // Bound last, after the script lists are filled, so the first binding pass already
            // sees eight entries on each side.
            this.DataContext = viewModel;
        }

        /// <summary>
        /// An edit to any single PC-side script property rebuilds the whole JSON string by reusing
        /// the collection handler; the null arguments are never read.
        /// </summary>
        private void PCScriptInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PCScriptInfoList_CollectionChanged(null,null);
        }

        /// <summary>
        /// The device-side equivalent: any property change on a device script entry reserializes
        /// the full DevBaseInfo script list.
        /// </summary>
        private void DevScriptInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DevScriptInfoList_CollectionChanged(null, null);
        }

        private void PCScriptInfoList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Keeps ScriptInfoListStr equal to the JSON of the full PC script list; the whole list
            // is serialized each time, never just the changed entry.
            viewModel.PCBaseInfo.ScriptInfoListStr = Newtonsoft.Json.JsonConvert.SerializeObject(viewModel.PCBaseInfo.ScriptInfoList);
        }

        private void DevScriptInfoList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Same serialization for the device-side list, run after every add, remove or property
            // change.
            viewModel.DevBaseInfo.ScriptInfoListStr = Newtonsoft.Json.JsonConvert.SerializeObject(viewModel.DevBaseInfo.ScriptInfoList);
            
        }

        private void Viewbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is not actually
                // down at that moment, so the exception is caught and the drag is skipped.
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// Refresh handler for the port list. When no ports are found, cb1 has no selection, and
        /// Button_Click_1 then returns at once because SelectedValue is null.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var names = Tool.SerialPortHelper.GetAllSerialPortNames();
            cb1.ItemsSource = names;
            if (names!=null && names.Any())
            {
                cb1.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Connect/disconnect toggle. Connecting opens the port, sends a wake frame and waits for
        /// its reply, then asks for the device type, then runs the full read list. Each stage
        /// starts inside the reply callback of the stage before, and each failure closes the port
        /// and shows a message in dia.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Nothing is selected in cb1 when the port list was empty, so there is nothing to
            // open.
            if (cb1.SelectedValue == null) return;
            // The caption doubles as the state: it holds the connect text while disconnected and
            // is changed to the disconnect text only after the device type has been read.
            if(tb_conn.Text== "连接设备")
            {
                // The loading control is added to dia first and removed by every outcome path:
                // error, timeout or success.
                Control.LoadControl loadControl = new Control.LoadControl("连接中...");
                try
                {
                    
                    dia.Children.Add(loadControl);
                    // The casts require cb2 to cb5 to hold int, string, int, int selections. A
                    // missing selection fails here, and the exception lands in the catch below,
                    // which closes the port and shows the message.
                    service = new Library.SerialPortService((string)cb1.SelectedValue, (int)cb2.SelectedValue, (string)cb4.SelectedValue, (int)cb3.SelectedValue, (int)cb5.SelectedValue);
                    // Subscribed before anything is sent so that no reply frame arrives without a
                    // handler.
                    service.RcvEvent += Service_RcvEvent;

                    // A one-byte zero frame sent without waiting, followed by the same frame sent
                    // with a wait. Only the second call's reply decides whether the wake step
                    // succeeds.
                    service.Send(new Library.Package.Package(0x02, new byte[1]));
                    loadControl.UpdateText("唤醒设备...");
                    // Waits for a reply with code 0x01. A null reply is treated as a failed wake
                    // and goes to the timeout branch further down.
                    service.SendAsync(new Library.Package.Package(0x02, new byte[1]), 0x01, (pack) =>
                    {
                        if (pack != null)
                        {
                            // A new view model discards every value from a previous session before
                            // the fresh read, and the same eight script entries and handlers are
                            // set up again.
                            viewModel = new MainWindowViewModel();
                            for (int i = 0; i < 8; i++)
                            {
                                viewModel.DevBaseInfo.ScriptInfoList.Add(new ScriptInfo() { ScriptTitle = "脚本" + (i + 1) });
                                viewModel.PCBaseInfo.ScriptInfoList.Add(new ScriptInfo() { ScriptTitle = "脚本" + (i + 1) });
                                viewModel.DevBaseInfo.ScriptInfoList.CollectionChanged += DevScriptInfoList_CollectionChanged;
                                viewModel.PCBaseInfo.ScriptInfoList.CollectionChanged += PCScriptInfoList_CollectionChanged;
                                viewModel.DevBaseInfo.ScriptInfoList.ToList().ForEach(x => x.PropertyChanged += DevScriptInfo_PropertyChanged);
                                viewModel.PCBaseInfo.ScriptInfoList.ToList().ForEach(x => x.PropertyChanged += PCScriptInfo_PropertyChanged);
                            }
                            // DataContext is a UI property, so the assignment is marshalled onto
                            // the window thread with Dispatcher.Invoke.
                            this.Dispatcher.Invoke(() => { this.DataContext = viewModel; });
                            loadControl.UpdateText("获取设备型号...");
                            // Type query: data byte 0x03, waiting for a reply with code 0x03. A
                            // null reply or an empty Data array goes to the error branch, which
                            // closes the port.
                            service.SendAsync(new Library.Package.Package(0x02, new byte[]{ 0x03 }), 0x03, (devtype) => {
                                if (devtype!=null&& devtype.Data.Length>0)
                                {
                                    var packages = new List<Tuple<string, Library.Package.Package,byte>>();
                                    // Sync is enabled before the reads so that every value read
                                    // now fills both sides, and the editable copy starts equal to
                                    // the device.
                                    IsAllowSync = true;
                                    // Example: reply data { 0x05 } gives devType 5. That selects
                                    // g3, the four sensor queries in AddPackageByDevType, and a
                                    // place in the poll range.
                                    devType = devtype.Data[0];
                                    AddPackageByDevType(packages);
                                    // classC is shown only for type codes 0x10, 0x11 and 0x12 and
                                    // hidden for every other code.
                                    if (!new List<byte> {0x10,0x11,0x12}.Contains(devType))
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            classC.Visibility = Visibility.Hidden;
                                        });
                                    else
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            classC.Visibility = Visibility.Visible;
                                        });
                                    // Exactly one of g0 to g6 is made visible for each known type
                                    // group, and the default branch hides them all. Codes 0x10 and
                                    // 0x11 also get their own image; all others use the same
                                    // default image.
                                    switch (devType)
                                    {
                                        
                                        case 0x04:
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                g0.Visibility = Visibility.Collapsed;
                                                g1.Visibility = Visibility.Visible;
                                                g2.Visibility = Visibility.Collapsed;
                                                g3.Visibility = Visibility.Collapsed;
                                                g4.Visibility = Visibility.Collapsed;
                                                g5.Visibility = Visibility.Collapsed;
                                                g6.Visibility = Visibility.Collapsed;
                                                img.Source = new BitmapImage(new Uri(@"/Image/gwnormal.png", UriKind.Relative));
                                            });                                          
                                            break;
                                        case 0x01:
                                        case 0x02:
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                g0.Visibility = Visibility.Collapsed;
                                                g1.Visibility = Visibility.Collapsed;
                                                g2.Visibility = Visibility.Visible;
                                                g3.Visibility = Visibility.Collapsed;
                                                g4.Visibility = Visibility.Collapsed;
                                                g5.Visibility = Visibility.Collapsed;
                                                g6.Visibility = Visibility.Collapsed;
                                                img.Source = new BitmapImage(new Uri(@"/Image/gwnormal.png", UriKind.Relative));
                                            });
                                            break;
                                        case 0x05:
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                g0.Visibility = Visibility.Collapsed;
                                                g1.Visibility = Visibility.Collapsed;
                                                g2.Visibility = Visibility.Collapsed;
                                                g3.Visibility = Visibility.Visible;
                                                g4.Visibility = Visibility.Collapsed;
                                                g5.Visibility = Visibility.Collapsed;
                                                g6.Visibility = Visibility.Collapsed;
                                                img.Source = new BitmapImage(new Uri(@"/Image/gwnormal.png", UriKind.Relative));
                                            });
                                            break;
                                        case 0x06:
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                g0.Visibility = Visibility.Collapsed;
                                                g1.Visibility = Visibility.Collapsed;
                                                g2.Visibility = Visibility.Collapsed;
                                                g3.Visibility = Visibility.Collapsed;
                                                g4.Visibility = Visibility.Visible;
                                                g5.Visibility = Visibility.Collapsed;
                                                g6.Visibility = Visibility.Collapsed;
                                                img.Source = new BitmapImage(new Uri(@"/Image/gwnormal.png", UriKind.Relative));
                                            });
                                            break;
                                        case 0x07:
                                        case 0x08:
                                        case 0x09:
                                        case 0x0A:
                                        case 0x0C:
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                g0.Visibility = Visibility.Visible;
                                                g1.Visibility = Visibility.Collapsed;
                                                g2.Visibility = Visibility.Collapsed;
                                                g3.Visibility = Visibility.Collapsed;
                                                g4.Visibility = Visibility.Collapsed;
                                                g5.Visibility = Visibility.Collapsed;
                                                g6.Visibility = Visibility.Collapsed;
                                                img.Source = new BitmapImage(new Uri(@"/Image/gwnormal.png", UriKind.Relative));
                                            });
                                            break;
                                        case 0x10:
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                g0.Visibility = Visibility.Collapsed;
                                                g1.Visibility = Visibility.Collapsed;
                                                g2.Visibility = Visibility.Collapsed;
                                                g3.Visibility = Visibility.Collapsed;
                                                g4.Visibility = Visibility.Collapsed;
                                                g5.Visibility = Visibility.Visible;
                                                g6.Visibility = Visibility.Collapsed;
                                                img.Source = new BitmapImage(new Uri(@"/Image/nodedtu.png", UriKind.Relative));
                                            });
                                            break;
                                        case 0x11:
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                g0.Visibility = Visibility.Collapsed;
                                                g1.Visibility = Visibility.Collapsed;
                                                g2.Visibility = Visibility.Collapsed;
                                                g3.Visibility = Visibility.Collapsed;
                                                g4.Visibility = Visibility.Collapsed;
                                                g5.Visibility = Visibility.Collapsed;
                                                g6.Visibility = Visibility.Visible;
                                                img.Source = new BitmapImage(new Uri(@"/Image/nodertu.png", UriKind.Relative));
                                            });
                                            break;
                                        default:
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                g0.Visibility = Visibility.Collapsed;
                                                g1.Visibility = Visibility.Collapsed;
                                                g2.Visibility = Visibility.Collapsed;
                                                g3.Visibility = Visibility.Collapsed;
                                                g4.Visibility = Visibility.Collapsed;
                                                g5.Visibility = Visibility.Collapsed;
                                                g6.Visibility = Visibility.Collapsed;
                                                img.Source = new BitmapImage(new Uri(@"/Image/gwnormal.png", UriKind.Relative));
                                            });
                                            break;
                                    }
                                    #region 
                                    // Display name for each type code. Codes 0x07 and 0x08 share a
                                    // name, and any code not listed, including 0x03 and 0x0B, gets
                                    // the unknown-device name.
                                    switch(devType)
                                    {
                                        case 0x01: viewModel.DevName="空气温湿度";break;
                                        case 0x02: viewModel.DevName = "土壤温湿度"; break;
                                        case 0x04: viewModel.DevName = "空气温度"; break;
                                        case 0x05: viewModel.DevName = "光照"; break;
                                        case 0x06: viewModel.DevName = "压力"; break;
                                        case 0x07: viewModel.DevName = "人体红外"; break;
                                        case 0x08: viewModel.DevName = "人体红外"; break;
                                        case 0x09: viewModel.DevName = "门磁"; break;
                                        case 0x0A: viewModel.DevName = "烟雾"; break;
                                        case 0x0C: viewModel.DevName = "漏水报警"; break;
                                        case 0x10: viewModel.DevName = "DTU"; break;
                                        case 0x11: viewModel.DevName = "RTU"; break;
                                        case 0x12: viewModel.DevName = "简易DTU"; break;
                                        default: viewModel.DevName = "未知设备"; break;
                                    }
                                    #endregion
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // The serial test button is shown only for the same three
                                        // codes that show classC.
                                        if(devType== 0x10 || devType == 0x11|| devType == 0x12)
                                        {
                                            btn_485test.Visibility = Visibility.Visible;
                                            
                                        }
                                        else
                                            btn_485test.Visibility = Visibility.Hidden;
                                    });
                                    // Created inside the dispatcher call so it is built on the UI
                                    // thread. The local is captured so the loop below can add
                                    // lines to it.
                                    Control.ShowProcessControl showProcessControl = null;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // Clearing IsNoStart is one of the two conditions the poll
                                        // loop waits for; the other, IsSendRealTimePackage, is set
                                        // only after the reads finish.
                                        viewModel.IsNoStart = false;
                                        tb_conn.Text = "断开连接";
                                        dia.Children.Remove(loadControl);
                                        showProcessControl = new Control.ShowProcessControl();
                                        showProcessControl.CloseEvent += ShowProcessControl_CloseEvent;
                                        dia.Children.Add(showProcessControl);

                                    });
                                    
                                    // Counters for the summary line. For type 0x05 the list holds
                                    // 23 common queries plus 4 sensor queries, so all ends at 27.
                                    int all = 0;
                                    int success = 0;
                                    int fail = 0;
                                    // Sends the queries strictly in order. Each SendAsync call
                                    // without a callback returns only when a reply arrives or the
                                    // wait ends, so no query overlaps another. The reply itself
                                    // reaches the view model through Service_RcvEvent, not through
                                    // this loop.
                                    packages.ForEach((i) => {
                                        all++;
                                        showProcessControl.AddTxt(i.Item1+"...", Colors.Gray);
                                      var reply= service.SendAsync(i.Item2,i.Item3);
                                        // A null reply is counted as a failure and reported as a
                                        // timeout; the loop always continues to the next query.
                                        if(reply==null)
                                        {
                                            fail++;
                                            showProcessControl.AddTxt(i.Item1 + " 超时", Colors.Red);
                                        }
                                        else
                                        {
                                            showProcessControl.AddTxt(i.Item1 + " 成功", Colors.Green);
                                            success++;
                                        }
                                    });
                                    showProcessControl.AddTxt(string.Format("获取完成 总共{0} 成功 {1} 失败 {2}", all,success,fail), Colors.Gray);

                                    showProcessControl.SetBtnShow();
                                    // Setting this only now starts the ten-second poll after the
                                    // full read, so the poll never interleaves with the initial
                                    // queries.
                                    IsSendRealTimePackage = true;

                                }
                                else
                                {
                                    //设备出现异常，断开连接
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // The type query failed. The port is closed, the loading
                                        // control is swapped for an error message, and tb_conn
                                        // keeps its connect caption so the user can try again.
                                        service?.Close();
                                        dia.Children.Remove(loadControl);
                                        Control.ShowControl showControl = new Control.ShowControl( "无法获取设备类型");
                                        showControl.CloseEvent += Show_CloseEvent;
                                        dia.Children.Add(showControl);
                                    });
                                }
                            });
                            
                        }
                        else
                        {
                            // No reply to the wake frame: the same cleanup and an error message,
                            // with the caption left unchanged.
                            this.Dispatcher.Invoke(() =>
                            {
                                dia.Children.Remove(loadControl);
                                service?.Close();
                                Control.ShowControl showControl = new Control.ShowControl("请求超时，无法唤醒设备");
                                showControl.CloseEvent += Show_CloseEvent;
                                dia.Children.Add(showControl);
                            });
                            
                        }
                    });

                    
                }
                catch(Exception err)
                {
                    // Reached by exceptions thrown while opening the port or sending the first
                    // frames. The cleanup matches the timeout branches, and the exception message
                    // is shown to the user.
                    dia.Children.Remove(loadControl);
                    service?.Close();
                    Control.ShowControl showControl = new Control.ShowControl(err.Message);
                    showControl.CloseEvent += Show_CloseEvent;
                    dia.Children.Add(showControl);
                }
            }
            else
            {
                // Disconnect: closes the port, then sets IsNoStart and clears the poll flag so the
                // background loop stops sending. The view model keeps its last values until the
                // next connect.
                service?.Close();
                viewModel.IsNoStart = true;
                IsSendRealTimePackage = false;
                tb_conn.Text = "连接设备";
            }
            
        }

        /// <summary>
        /// Appends, in a fixed order, the query packages for the current devType. Each tuple holds
        /// a progress label, the frame-0x02 request, and the code passed to SendAsync. That code is
        /// the frame Service_RcvEvent decodes for the answer.
        /// </summary>
        private void AddPackageByDevType(List<Tuple<string, Library.Package.Package, byte>> packages)
        {
            
                // These 23 queries are sent for every type: network identity and keys, radio
                // settings, and both serial ports.
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取短地址", new Library.Package.Package(0x02, new byte[] { 0x10 }), 0x10));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取长地址", new Library.Package.Package(0x02, new byte[] { 0x11 }), 0x11));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取AppEUI", new Library.Package.Package(0x02, new byte[] { 0x12 }), 0x12));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取AppKey", new Library.Package.Package(0x02, new byte[] { 0x13 }), 0x13));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取AppsKey", new Library.Package.Package(0x02, new byte[] { 0x14 }), 0x14));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取NwksKey", new Library.Package.Package(0x02, new byte[] { 0x15 }), 0x15));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取入网方式", new Library.Package.Package(0x02, new byte[] { 0x16 }), 0x16));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取Class", new Library.Package.Package(0x02, new byte[] { 0x17 }), 0x17));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取应答", new Library.Package.Package(0x02, new byte[] { 0x18 }), 0x18));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取ADR", new Library.Package.Package(0x02, new byte[] { 0x19 }), 0x19));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取频率", new Library.Package.Package(0x02, new byte[] { 0x1B }), 0x1B));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取SF", new Library.Package.Package(0x02, new byte[] { 0x1C }), 0x1C));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取发射功率", new Library.Package.Package(0x02, new byte[] { 0x1D }), 0x1D));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取重传次数", new Library.Package.Package(0x02, new byte[] { 0x1E }), 0x1E));
                // Baud, data bit, stop bit and parity are queried twice, with selector 0 and with
                // selector 1. Both answers carry the same code, and Service_RcvEvent tells them
                // apart by the first data byte.
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取波特率", new Library.Package.Package(0x02, new byte[] { 0x40, 0 }), 0x40));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取数据位", new Library.Package.Package(0x02, new byte[] { 0x41, 0 }), 0x41));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取停止位", new Library.Package.Package(0x02, new byte[] { 0x42, 0 }), 0x42));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取校验位", new Library.Package.Package(0x02, new byte[] { 0x43, 0 }), 0x43));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取串口延时", new Library.Package.Package(0x02, new byte[] { 0x44 }), 0x44));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取232波特率", new Library.Package.Package(0x02, new byte[] { 0x40, 1 }), 0x40));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取232数据位", new Library.Package.Package(0x02, new byte[] { 0x41, 1 }), 0x41));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取232停止位", new Library.Package.Package(0x02, new byte[] { 0x42, 1 }), 0x42));
                packages.Add(new Tuple<string, Library.Package.Package, byte>("获取232校验位", new Library.Package.Package(0x02, new byte[] { 0x43, 1 }), 0x43));
                // Type-specific queries are added after the common ones. Codes 0x12 and any
                // unlisted code add nothing, so they get only the 23 common queries.
                switch(devType)
                {
                case 0x01:
                case 0x02:
                case 0x04:
                case 0x05:
                case 0x06:
                    // Sensor queries carry devType as the second byte. Types 1, 2, 4, 5 and 6 get
                    // cycle, alarm, calibration and threshold queries, which adds four.
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取周期", new Library.Package.Package(0x02, new byte[] { 0x50, devType }), 0x50));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取报警值", new Library.Package.Package(0x02, new byte[] { 0x51, devType }), 0x51));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取校验位", new Library.Package.Package(0x02, new byte[] { 0x52, devType }), 0x52));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取阈值", new Library.Package.Package(0x02, new byte[] { 0x53, devType }), 0x53));
                    break;
                case 0x07:
                case 0x08:
                case 0x09:
                case 0x0A:
                case 0x0C:
                    // Types 0x07 to 0x0C get only the cycle query.
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取周期", new Library.Package.Package(0x02, new byte[] { 0x50, devType }), 0x50));
                    break;
                case 0x10:
                    // Types 0x10 and 0x11 add four queries for each of the eight scripts, 32 in
                    // all. The second byte is the script index 0 to 7, which the reply handlers
                    // use to pick the list entry.
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本1内容", new Library.Package.Package(0x02, new byte[] { 0x30, 0 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本1开关", new Library.Package.Package(0x02, new byte[] { 0x31, 0 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本1类型", new Library.Package.Package(0x02, new byte[] { 0x33, 0 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本1周期", new Library.Package.Package(0x02, new byte[] { 0x32, 0 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本2内容", new Library.Package.Package(0x02, new byte[] { 0x30, 1 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本2开关", new Library.Package.Package(0x02, new byte[] { 0x31, 1 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本2类型", new Library.Package.Package(0x02, new byte[] { 0x33, 1 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本2周期", new Library.Package.Package(0x02, new byte[] { 0x32, 1 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本3内容", new Library.Package.Package(0x02, new byte[] { 0x30, 2 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本3开关", new Library.Package.Package(0x02, new byte[] { 0x31, 2 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本3类型", new Library.Package.Package(0x02, new byte[] { 0x33, 2 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本3周期", new Library.Package.Package(0x02, new byte[] { 0x32, 2 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本4内容", new Library.Package.Package(0x02, new byte[] { 0x30, 3 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本4开关", new Library.Package.Package(0x02, new byte[] { 0x31, 3 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本4类型", new Library.Package.Package(0x02, new byte[] { 0x33, 3 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本4周期", new Library.Package.Package(0x02, new byte[] { 0x32, 3 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本5内容", new Library.Package.Package(0x02, new byte[] { 0x30, 4 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本5开关", new Library.Package.Package(0x02, new byte[] { 0x31, 4 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本5类型", new Library.Package.Package(0x02, new byte[] { 0x33, 4 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本5周期", new Library.Package.Package(0x02, new byte[] { 0x32, 4 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本6内容", new Library.Package.Package(0x02, new byte[] { 0x30, 5 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本6开关", new Library.Package.Package(0x02, new byte[] { 0x31, 5 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本6类型", new Library.Package.Package(0x02, new byte[] { 0x33, 5 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本6周期", new Library.Package.Package(0x02, new byte[] { 0x32, 5 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本7内容", new Library.Package.Package(0x02, new byte[] { 0x30, 6 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本7开关", new Library.Package.Package(0x02, new byte[] { 0x31, 6 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本7类型", new Library.Package.Package(0x02, new byte[] { 0x33, 6 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本7周期", new Library.Package.Package(0x02, new byte[] { 0x32, 6 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本8内容", new Library.Package.Package(0x02, new byte[] { 0x30, 7 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本8开关", new Library.Package.Package(0x02, new byte[] { 0x31, 7 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本8类型", new Library.Package.Package(0x02, new byte[] { 0x33, 7 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本8周期", new Library.Package.Package(0x02, new byte[] { 0x32, 7 }), 0x32));
                    break;
                case 0x11:
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本1内容", new Library.Package.Package(0x02, new byte[] { 0x30, 0 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本1开关", new Library.Package.Package(0x02, new byte[] { 0x31, 0 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本1类型", new Library.Package.Package(0x02, new byte[] { 0x33, 0 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本1周期", new Library.Package.Package(0x02, new byte[] { 0x32, 0 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本2内容", new Library.Package.Package(0x02, new byte[] { 0x30, 1 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本2开关", new Library.Package.Package(0x02, new byte[] { 0x31, 1 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本2类型", new Library.Package.Package(0x02, new byte[] { 0x33, 1 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本2周期", new Library.Package.Package(0x02, new byte[] { 0x32, 1 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本3内容", new Library.Package.Package(0x02, new byte[] { 0x30, 2 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本3开关", new Library.Package.Package(0x02, new byte[] { 0x31, 2 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本3类型", new Library.Package.Package(0x02, new byte[] { 0x33, 2 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本3周期", new Library.Package.Package(0x02, new byte[] { 0x32, 2 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本4内容", new Library.Package.Package(0x02, new byte[] { 0x30, 3 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本4开关", new Library.Package.Package(0x02, new byte[] { 0x31, 3 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本4类型", new Library.Package.Package(0x02, new byte[] { 0x33, 3 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本4周期", new Library.Package.Package(0x02, new byte[] { 0x32, 3 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本5内容", new Library.Package.Package(0x02, new byte[] { 0x30, 4 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本5开关", new Library.Package.Package(0x02, new byte[] { 0x31, 4 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本5类型", new Library.Package.Package(0x02, new byte[] { 0x33, 4 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本5周期", new Library.Package.Package(0x02, new byte[] { 0x32, 4 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本6内容", new Library.Package.Package(0x02, new byte[] { 0x30, 5 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本6开关", new Library.Package.Package(0x02, new byte[] { 0x31, 5 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本6类型", new Library.Package.Package(0x02, new byte[] { 0x33, 5 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本6周期", new Library.Package.Package(0x02, new byte[] { 0x32, 5 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本7内容", new Library.Package.Package(0x02, new byte[] { 0x30, 6 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本7开关", new Library.Package.Package(0x02, new byte[] { 0x31, 6 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本7类型", new Library.Package.Package(0x02, new byte[] { 0x33, 6 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本7周期", new Library.Package.Package(0x02, new byte[] { 0x32, 6 }), 0x32));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本8内容", new Library.Package.Package(0x02, new byte[] { 0x30, 7 }), 0x30));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本8开关", new Library.Package.Package(0x02, new byte[] { 0x31, 7 }), 0x31));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本8类型", new Library.Package.Package(0x02, new byte[] { 0x33, 7 }), 0x33));
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("获取脚本8周期", new Library.Package.Package(0x02, new byte[] { 0x32, 7 }), 0x32));
                    break;
            }
        }

        private void ShowProcessControl_CloseEvent(Control.ShowProcessControl obj)
        {
            // Removes the progress control from dia when the user closes it; the control raises
            // CloseEvent only after SetBtnShow has shown its button.
            dia.Children.Remove(obj);
        }

        /// <summary>
        /// Decodes one received frame by its Frame code and stores the value in DevBaseInfo. While
        /// IsAllowSync is true it stores the same value in PCBaseInfo. Real-time values (0x54) are
        /// always written to both sides. Unknown codes and 0x1A are ignored, and the reads assume
        /// the data holds at least as many bytes as each case indexes.
        /// </summary>
        private void Service_RcvEvent(Library.Package.Package obj)
        {
            switch (obj.Frame)
            {
                case 0x10:  //短地址
                    // Address and key fields are kept as hex strings of the raw bytes. The write
                    // path sends them back through Tool.Extend.ToArray, and the write-side length
                    // checks expect 8, 16 or 32 hex characters.
                    viewModel.DevBaseInfo.ShortAddr=Tool.Extend.ToHexString( obj.Data);
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.ShortAddr = Tool.Extend.ToHexString(obj.Data);
                    break;
                case 0x11: //长地址
                    viewModel.DevBaseInfo.LongAddr=Tool.Extend.ToHexString(obj.Data);
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.LongAddr = Tool.Extend.ToHexString(obj.Data);
                    break;
                case 0x12:  //AppEui
                    viewModel.DevBaseInfo.AppEui=Tool.Extend.ToHexString(obj.Data);
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.AppEui = Tool.Extend.ToHexString(obj.Data);
                    break;
                case 0x13:  //AppKey
                    viewModel.DevBaseInfo.AppKey=Tool.Extend.ToHexString(obj.Data);
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.AppKey = Tool.Extend.ToHexString(obj.Data);
                    break;
                case 0x14:  //AppSkey
                    viewModel.DevBaseInfo.AppSkey=Tool.Extend.ToHexString(obj.Data);
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.AppSkey = Tool.Extend.ToHexString(obj.Data);
                    break;
                case 0x15:  //NwkSkey
                    viewModel.DevBaseInfo.NwkSkey=Tool.Extend.ToHexString(obj.Data);
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.NwkSkey = Tool.Extend.ToHexString(obj.Data);
                    break;
                case 0x16:  //入网方式
                    // Join mode, class, ack and ADR are single raw bytes, taken from the first
                    // data byte with no range check.
                    viewModel.DevBaseInfo.ConnectType=obj.Data[0];
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.ConnectType = obj.Data[0];
                    break;
                case 0x17:  //Class
                    viewModel.DevBaseInfo.DevClass=obj.Data[0];
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.DevClass = obj.Data[0];
                    break;
                case 0x18:  //应答
                    viewModel.DevBaseInfo.Ack=obj.Data[0];
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.Ack = obj.Data[0];
                    break;
                case 0x19:  //ADR
                    viewModel.DevBaseInfo.ADR=obj.Data[0];
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.ADR = obj.Data[0];
                    break;
                case 0x1A:
                    break;
                case 0x1B:  //频率
                    // Frequency reply: two bytes, start and end, each stored as-is. Writing sends
                    // them back as two bytes in the same order.
                    viewModel.DevBaseInfo.StartFreq = obj.Data[0];
                    viewModel.DevBaseInfo.EndFreq = obj.Data[1];
                    if (IsAllowSync)
                    {
                        viewModel.PCBaseInfo.StartFreq = obj.Data[0];
                        viewModel.PCBaseInfo.EndFreq = obj.Data[1];
                    }
                    break;
                case 0x1C:  //SF
                    viewModel.DevBaseInfo.SF=obj.Data[0];
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.SF = obj.Data[0];
                    break;
                case 0x1D:  //发射功率
                    viewModel.DevBaseInfo.SendFreq=obj.Data[0];
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.SendFreq = obj.Data[0];
                    break;
                case 0x1E:  //重发次数
                    viewModel.DevBaseInfo.ReSend=obj.Data[0];
                    if (IsAllowSync)
                        viewModel.PCBaseInfo.ReSend = obj.Data[0];
                    break;
                case 0x40:  //波特率
                    {
                        int baud = 0;
                        // Maps the baud code in the second byte to a rate: 0x01 is 1200 and so on
                        // up to 0x0B, which is 115200. A code outside 1 to 11 leaves baud at 0.
                        switch (obj.Data[1])
                        {
                            case 0x01:
                                {
                                    baud = 1200;
                                }
                                break;
                            case 0x02:
                                {
                                    baud = 2400;
                                }
                                break;
                            case 0x03:
                                {
                                    baud = 4800;
                                }
                                break;
                            case 0x04:
                                {
                                    baud = 9600;
                                }
                                break;
                            case 0x05:
                                {
                                    baud = 14400;
                                }
                                break;
                            case 0x06:
                                {
                                    baud = 19200;
                                }
                                break;
                            case 0x07:
                                {
                                    baud = 38400;
                                }
                                break;
                            case 0x08:
                                {
                                    baud = 43000;
                                }
                                break;
                            case 0x09:
                                {
                                    baud = 57600;
                                }
                                break;
                            case 0x0A:
                                {
                                    baud = 76800;
                                }
                                break;
                            case 0x0B:
                                {
                                    baud = 115200;
                                }
                                break;
                        }
                        // The first byte picks the port: 0 stores into BT, and any other value
                        // stores into rs232BT. Example: { 0x00, 0x04 } sets BT to 9600.
                        if (obj.Data[0] == 0)
                        {
                            viewModel.DevBaseInfo.BT = baud;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.BT = baud;
                        }
                        else
                        {
                            viewModel.DevBaseInfo.rs232BT = baud;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.rs232BT = baud;
                        }
                        
                    }
                    break;
                case 0x41:  //数据位
                    {
                        int data = 0;
                        // Code 0 means 7 data bits and any other code means 8; the write path
                        // encodes 7 as 0 and everything else as 1.
                        if (obj.Data[1] == 0x00)
                            data = 7;
                        else
                            data = 8;
                        if (obj.Data[0] == 0)
                        {
                            viewModel.DevBaseInfo.DataBit = data;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.DataBit = data;
                        }
                        else
                        {
                            viewModel.DevBaseInfo.rs232DataBit = data;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.rs232DataBit = data;
                        }
                    }
                    break;
                case 0x42:  //停止位
                    {
                        int stop = 0;
                        // Code 0 means one stop bit and any other code means two, mirrored by the
                        // write path.
                        if (obj.Data[1] == 0x00)
                            stop = 1;
                        else
                            stop = 2;
                        if (obj.Data[0] == 0)
                        {
                            viewModel.DevBaseInfo.StopBit = stop;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.StopBit = stop;
                        }
                        else
                        {
                            viewModel.DevBaseInfo.rs232StopBit = stop;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.rs232StopBit = stop;
                        }

                    }
                    break;
                case 0x43:  //校验位
                    {
                        string v = "";
                        // Parity codes 0 to 4 map to None, Odd, Even, Mark and Space in that
                        // order. Any other code leaves an empty string, which no parity list item
                        // matches.
                        if (obj.Data[1] == 0x00)
                            v = "None";
                        else if (obj.Data[1] == 0x01)
                            v = "Odd";
                        else if (obj.Data[1] == 0x02)
                            v = "Even";
                        else if (obj.Data[1] == 0x03)
                            v = "Mark";
                        else if (obj.Data[1] == 0x04)
                            v = "Space";
                        if (obj.Data[0] == 0)
                        {
                            viewModel.DevBaseInfo.ParityBit = v;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ParityBit = v;
                        }
                        else
                        {
                            viewModel.DevBaseInfo.rs232ParityBit = v;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.rs232ParityBit = v;
                        }

                    }
                    break;
                case 0x44:  //串口延时
                    {
                        // Big-endian 16-bit delay: data { 0x01, 0xF4 } gives (1 << 8) | 0xF4 =
                        // 500.
                        int delay = (obj.Data[0] << 8) | obj.Data[1];
                        viewModel.DevBaseInfo.Delay485 = delay;
                        if (IsAllowSync)
                            viewModel.PCBaseInfo.Delay485 = delay;
                    }
                    break;
                case 0x50:  //采集周期
                    {
                        // Two 24-bit big-endian cycles follow the type byte. Example: { t, 0x00,
                        // 0x0E, 0x10, 0x00, 0x00, 0x3C } gives a send cycle of 3600 and a collect
                        // cycle of 60.
                        int cycle1 = (obj.Data[1] << 16) | (obj.Data[2] << 8) | (obj.Data[3]);
                        int cycle2 = (obj.Data[4] << 16) | (obj.Data[5] << 8) | (obj.Data[6]);
                        viewModel.DevBaseInfo.SendCycle = cycle1;
                        if (IsAllowSync)
                            viewModel.PCBaseInfo.SendCycle = cycle1;
                        viewModel.DevBaseInfo.CollectCycle = cycle2;
                        if (IsAllowSync)
                            viewModel.PCBaseInfo.CollectCycle = cycle2;
                    }
                    break;
                case 0x51:  //报警值
                    {
                        // The first byte names the sensor: 0x04 temperature, 0x05 light, 0x06
                        // pressure. Any other value changes nothing.
                        if (obj.Data[0] == 0x04)
                        {
                            // The eight bytes after the type byte are parsed by FreqPackage. Its
                            // StartFreq becomes the maximum and its EndFreq the minimum, the same
                            // pair order the write path passes to the FreqPackage constructor.
                            Library.Package.FreqPackage freq = new Library.Package.FreqPackage(Tool.Extend.SubArray(obj.Data, 1, 8));
                            viewModel.DevBaseInfo.MaxTemp = freq.StartFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MaxTemp = freq.StartFreq;
                            viewModel.DevBaseInfo.MinTemp = freq.EndFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MinTemp = freq.EndFreq;
                        }
                        else if (obj.Data[0] == 0x05)
                        {
                            Library.Package.FreqPackage freq = new Library.Package.FreqPackage(Tool.Extend.SubArray(obj.Data, 1, 8));
                            viewModel.DevBaseInfo.MaxLight = freq.StartFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MaxLight = freq.StartFreq;
                            viewModel.DevBaseInfo.MinLight = freq.EndFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MinLight = freq.EndFreq;
                        }
                        else if (obj.Data[0] == 0x06)
                        {
                            Library.Package.FreqPackage freq = new Library.Package.FreqPackage(Tool.Extend.SubArray(obj.Data, 1, 8));
                            viewModel.DevBaseInfo.MaxPressure = freq.StartFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MaxPressure = freq.StartFreq;
                            viewModel.DevBaseInfo.MinPressure = freq.EndFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MinPressure = freq.EndFreq;
                        }
                    }
                    break;
                case 0x52:  //校准值
                    {
                        // Calibration uses the same eight-byte pair layout after the type byte:
                        // StartFreq becomes KCal and EndFreq becomes BCal, with no check of the
                        // type byte.
                        Library.Package.FreqPackage freq = new Library.Package.FreqPackage(Tool.Extend.SubArray(obj.Data, 1, 8));
                        viewModel.DevBaseInfo.KCal = freq.StartFreq;
                        if (IsAllowSync)
                            viewModel.PCBaseInfo.KCal = freq.StartFreq;
                        viewModel.DevBaseInfo.BCal = freq.EndFreq;
                        if (IsAllowSync)
                            viewModel.PCBaseInfo.BCal = freq.EndFreq;
                    }
                    break;
                case 0x53:  //阈值
                    {
                        if (obj.Data[0] == 0x04)
                        {
                            // Thresholds are four bytes after the type byte, turned into a float
                            // by Tool.Extend.ToFloat; the write path produces the bytes with
                            // Tool.Extend.ToBytes.
                            var value = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 1, 4));
                            viewModel.DevBaseInfo.ThresholdTemp = value;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ThresholdTemp = value;
                        }
                        else if(obj.Data[0]==0x05)
                        {
                            var value = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 1, 4));
                            viewModel.DevBaseInfo.ThresholdLight = value;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ThresholdLight = value;
                        }
                        else if (obj.Data[0] == 0x06)
                        {
                            var value = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 1, 4));
                            viewModel.DevBaseInfo.ThresholdPressure = value;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ThresholdPressure = value;
                        }
                        
                    }
                    break;
                case 0x54:  //实时上报
                    {

                        // Real-time readings are display-only, so they skip the IsAllowSync check
                        // and always go to both sides.
                        if (obj.Data[0] == 0x04)
                        {
                            var value = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 1, 4));
                            viewModel.DevBaseInfo.RealTimeTemp = value;
                            viewModel.PCBaseInfo.RealTimeTemp = value;
                        }
                        else if (obj.Data[0] == 0x05)
                        {
                            var value = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 1, 4));
                            viewModel.DevBaseInfo.RealTimeLight = value;
                            viewModel.PCBaseInfo.RealTimeLight = value;
                        }
                        else if (obj.Data[0] == 0x06)
                        {
                            var value = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 1, 4));
                            viewModel.DevBaseInfo.RealTimePressure = value;
                            viewModel.PCBaseInfo.RealTimePressure = value;
                        }
                    }
                    break;
                case 0x30:  //脚本
                    {
                        // Script content carries its index in the second byte. The first byte is
                        // left unread here; the write path puts a length there. The hex content is
                        // everything from offset 2 to the end.
                        int index = obj.Data[1];
                        if (0 <= index && index < 8)
                        {
                            viewModel.DevBaseInfo.ScriptInfoList[index].ScriptContent = Tool.Extend.ToHexString(Tool.Extend.SubArray(obj.Data, 2, obj.Data.Length-2));
                            // An index outside 0 to 7 is ignored, so a malformed reply cannot
                            // index past the eight entries.
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ScriptInfoList[index].ScriptContent = Tool.Extend.ToHexString(Tool.Extend.SubArray(obj.Data, 2, obj.Data.Length-2));
                        }  
                    }
                    break;
                case 0x31:  //脚本开关
                    {
                        // Switch, cycle and type replies put the index in the first byte. For the
                        // switch, only the value 0x01 counts as enabled.
                        int index = obj.Data[0];
                        if (0 <= index && index < 8)
                        {
                            viewModel.DevBaseInfo.ScriptInfoList[index].ScriptEnable = obj.Data[1]==0x01;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ScriptInfoList[index].ScriptEnable = obj.Data[1] == 0x01;
                        }
                    }
                    break;
                case 0x32:  //脚本周期
                    {
                        int index = obj.Data[0];
                        if (0 <= index && index < 8)
                        {
                            // Script cycle is a 24-bit big-endian value: { 2, 0x00, 0x01, 0x2C }
                            // sets script 3 to 300.
                            viewModel.DevBaseInfo.ScriptInfoList[index].ScriptTime = (obj.Data[1]<<16)|(obj.Data[2]<<8)|(obj.Data[3]);
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ScriptInfoList[index].ScriptTime = (obj.Data[1] << 16) | (obj.Data[2] << 8) | (obj.Data[3]);
                        }
                    }
                    break;
                case 0x33:  //脚本类型
                    {
                        int index = obj.Data[0];
                        if (0 <= index && index < 8)
                        {
                            viewModel.DevBaseInfo.ScriptInfoList[index].ScriptType = obj.Data[1];
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ScriptInfoList[index].ScriptType = obj.Data[1];
                        }
                    }
                    break;
                case 0xFF:  //复合查询
                    {
                        // A composite reply starts with a length byte that is dropped here. After
                        // that, Data[0] is the sub-command (0x51, 0x52, 0x53 or 0x54), Data[1] is
                        // the type byte, and the values follow.
                        obj.Data = Tool.Extend.SubArray(obj.Data, 1, obj.Data.Length - 1);
                        if (obj.Data[0] == 0x51)
                        {
                            // Two blocks come back to back, each a two-byte header and an
                            // eight-byte pair. The first pair is at offset 2 and the second at 2 +
                            // 8 + 2 = 12, which matches what the write path builds for types 1 and
                            // 2.
                            Library.Package.FreqPackage freq = new Library.Package.FreqPackage(Tool.Extend.SubArray(obj.Data, 2, 8));
                            viewModel.DevBaseInfo.MaxTemp = freq.StartFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MaxTemp = freq.StartFreq;
                            viewModel.DevBaseInfo.MinTemp = freq.EndFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MinTemp = freq.EndFreq;

                            Library.Package.FreqPackage freq2 = new Library.Package.FreqPackage(Tool.Extend.SubArray(obj.Data, 12, 8));
                            viewModel.DevBaseInfo.MaxHum = freq2.StartFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MaxHum = freq2.StartFreq;
                            viewModel.DevBaseInfo.MinHum = freq2.EndFreq;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.MinHum = freq2.EndFreq;
                        }
                        else if (obj.Data[0] == 0x53)
                        {
                            // Float version of the same layout: header, four bytes, header, four
                            // bytes. The first value is at offset 2 and the second at 2 + 4 + 2 =
                            // 8.
                            var value =Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 2, 4));
                            viewModel.DevBaseInfo.ThresholdTemp = value;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ThresholdTemp = value;
                            var value2 = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 8, 4));
                            viewModel.DevBaseInfo.ThresholdHum = value2;
                            if (IsAllowSync)
                                viewModel.PCBaseInfo.ThresholdHum = value2;
                        }
                        else if (obj.Data[0] == 0x54)
                        {
                            // Composite real-time values fill both temperature and humidity on
                            // both sides without the sync check, like the single-value 0x54 case.
                            var value = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 2, 4));
                            viewModel.DevBaseInfo.RealTimeTemp = value;
                            viewModel.PCBaseInfo.RealTimeTemp = value;
                            var value2 = Tool.Extend.ToFloat(Tool.Extend.SubArray(obj.Data, 8, 4));
                            viewModel.DevBaseInfo.RealTimeHum = value2;
                            viewModel.PCBaseInfo.RealTimeHum = value2;
                        }
                        else if (obj.Data[0] == 0x52)
                        {
                            // Two calibration pairs. The first fills KCal/BCal and the second
                            // KCal1/BCal1, and each side is written only while sync is allowed.
                            var freq = new Library.Package.FreqPackage( Tool.Extend.SubArray(obj.Data, 2, 8));
                            viewModel.DevBaseInfo.KCal = freq.StartFreq;
                            viewModel.DevBaseInfo.BCal = freq.EndFreq;
                            if (IsAllowSync)
                            {
                                viewModel.PCBaseInfo.KCal = freq.StartFreq;
                                viewModel.PCBaseInfo.BCal = freq.EndFreq;
                            }

                             var freq2 =new Library.Package.FreqPackage( Tool.Extend.SubArray(obj.Data, 12, 8));
                            viewModel.DevBaseInfo.KCal1 = freq2.StartFreq;
                            viewModel.DevBaseInfo.BCal1 =freq2.EndFreq;
                            if (IsAllowSync)
                            {
                                viewModel.PCBaseInfo.KCal1 = freq2.StartFreq;
                                viewModel.PCBaseInfo.BCal1 = freq2.EndFreq;
                            }
                                
                        }
                    }
                    break;
            }
           
        }

        private void Show_CloseEvent(UserControl obj)
        {
            // Removes a message control from dia when its close event fires; it serves the error
            // and timeout messages from Button_Click_1.
            dia.Children.Remove(obj);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process outright, which also stops the endless poll task
            // and any batch still running.
            this.Close();
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Write handler. It builds one package for each PC-side field that differs from the
        /// device-side value, shows a progress control, and sends the packages one by one on a
        /// background task. Each write uses its field's own frame code, not 0x02, and waits for a
        /// reply with that same code.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Sync is switched off so that replies during or after the write change only
            // DevBaseInfo and never overwrite the values the user entered. The handler leaves it
            // off; Button_Click_4 or a new connect turns it back on.
            IsSendRealTimePackage = false;
            IsAllowSync = false;
            var packages = new List<Tuple<string, Library.Package.Package,byte>>();
            #region
            // Address and key writes require the text box to hold exactly the full hex length: 8
            // characters (4 bytes) for the short address, 16 for the long address and AppEui, and
            // 32 for the keys. Shorter or empty input skips that field.
            if (tb_shortAddr.Text?.Length==8 && viewModel.DevBaseInfo.ShortAddr != viewModel.PCBaseInfo.ShortAddr)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入短地址", new Library.Package.Package(0x10, Tool.Extend.ToArray(viewModel.PCBaseInfo.ShortAddr)),0x10));
            }
            if (tb_longAddr.Text?.Length == 16 && viewModel.DevBaseInfo.LongAddr != viewModel.PCBaseInfo.LongAddr)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入长地址", new Library.Package.Package(0x11, Tool.Extend.ToArray(viewModel.PCBaseInfo.LongAddr)), 0x11));
            }
            if (tb_appEui.Text?.Length == 16 && viewModel.DevBaseInfo.AppEui != viewModel.PCBaseInfo.AppEui)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入AppEui", new Library.Package.Package(0x12, Tool.Extend.ToArray(viewModel.PCBaseInfo.AppEui)), 0x12));
            }
            if (tb_appKey.Text?.Length == 32 && viewModel.DevBaseInfo.AppKey != viewModel.PCBaseInfo.AppKey)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入AppKey", new Library.Package.Package(0x13, Tool.Extend.ToArray(viewModel.PCBaseInfo.AppKey)), 0x13));
            }
            if (tb_appSkey.Text?.Length == 32 && viewModel.DevBaseInfo.AppSkey != viewModel.PCBaseInfo.AppSkey)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入AppSkey", new Library.Package.Package(0x14, Tool.Extend.ToArray(viewModel.PCBaseInfo.AppSkey)), 0x14));
            }
            if (tb_nwkSkey.Text?.Length == 32 && viewModel.DevBaseInfo.NwkSkey != viewModel.PCBaseInfo.NwkSkey)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入NwkSkey", new Library.Package.Package(0x15, Tool.Extend.ToArray(viewModel.PCBaseInfo.NwkSkey)), 0x15));
            }
            // Single-byte settings are written whenever the two sides differ, with no length or
            // range check.
            if (viewModel.DevBaseInfo.ConnectType != viewModel.PCBaseInfo.ConnectType)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入入网方式", new Library.Package.Package(0x16, new byte[] { viewModel.PCBaseInfo.ConnectType }), 0x16));
            }
            if (viewModel.DevBaseInfo.DevClass!=viewModel.PCBaseInfo.DevClass)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入Class", new Library.Package.Package(0x17, new byte[] { viewModel.PCBaseInfo.DevClass }),0x17));
            }
            if (viewModel.DevBaseInfo.Ack != viewModel.PCBaseInfo.Ack)
            {
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入Ack", new Library.Package.Package(0x18, new byte[] { viewModel.PCBaseInfo.Ack }),0x18));
            }
            if (viewModel.DevBaseInfo.ADR != viewModel.PCBaseInfo.ADR)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入ADR", new Library.Package.Package(0x19, new byte[] { viewModel.PCBaseInfo.ADR }), 0x19));
            }
            if (viewModel.DevBaseInfo.StartFreq != viewModel.PCBaseInfo.StartFreq || viewModel.DevBaseInfo.EndFreq != viewModel.PCBaseInfo.EndFreq)
            {
                // Both frequency bytes are sent together when either one changes. The casts keep
                // only the low eight bits, so 256 would go out as 0.
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入频率", new Library.Package.Package(0x1B, new byte[] { (byte)viewModel.PCBaseInfo.StartFreq, (byte)viewModel.PCBaseInfo.EndFreq }),0x1B));
            }
            if (viewModel.DevBaseInfo.SF != viewModel.PCBaseInfo.SF)
            {
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入SF", new Library.Package.Package(0x1C, new byte[] { (byte)viewModel.PCBaseInfo.SF }), 0x1C));
            }
            if (viewModel.DevBaseInfo.SendFreq != viewModel.PCBaseInfo.SendFreq)
            {
                packages.Add(new Tuple<string, Library.Package.Package,byte>("写入发送功率", new Library.Package.Package(0x1D, new byte[] { (byte)viewModel.PCBaseInfo.SendFreq }), 0x1D));
            }
            if (viewModel.DevBaseInfo.ReSend != viewModel.PCBaseInfo.ReSend)
            {
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入重发次数", new Library.Package.Package(0x1E, new byte[] { (byte)viewModel.PCBaseInfo.ReSend }),0x1E));
            }
            #region 485
            if (viewModel.DevBaseInfo.BT != viewModel.PCBaseInfo.BT)
            {
                // The baud byte is the 1-based position of the rate in GetAllBaudRate, so that
                // list's order has to match the 1 to 11 table in Service_RcvEvent. A rate not in
                // the list gives IndexOf -1, and 0 is sent.
                var package = new Library.Package.Package(0x40, new byte[] { 0x00, (byte)(Tool.SerialPortHelper.GetAllBaudRate().IndexOf(viewModel.PCBaseInfo.BT)+1) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入485比特率", package,0x40));
            }
            if (viewModel.DevBaseInfo.DataBit != viewModel.PCBaseInfo.DataBit)
            {
                // Selector 0x00 addresses the same port that Service_RcvEvent stores in
                // BT/DataBit/StopBit/ParityBit. 7 data bits is sent as 0 and anything else as 1.
                var package = new Library.Package.Package(0x41, new byte[] { 0x00, (byte)(viewModel.PCBaseInfo.DataBit==7 ? 0x00 : 0x01) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入485数据率",package ,0x41));
            }
            if (viewModel.DevBaseInfo.StopBit != viewModel.PCBaseInfo.StopBit)
            {
                // One stop bit is sent as 0 and anything else as 1, the reverse of the decode in
                // Service_RcvEvent.
                var package = new Library.Package.Package(0x42, new byte[] { 0x00, (byte)(viewModel.PCBaseInfo.StopBit==1 ? 0x00 : 0x01) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入485停止", package, 0x42));
            }
            if (viewModel.DevBaseInfo.ParityBit != viewModel.PCBaseInfo.ParityBit)
            {
                // The parity byte is the 0-based index in GetAllParityName, so that list must run
                // None, Odd, Even, Mark, Space to match the decoder; an unknown name sends 0xFF,
                // the low byte of -1.
                var package = new Library.Package.Package(0x43, new byte[] { 0x00, (byte)(Tool.SerialPortHelper.GetAllParityName().IndexOf(viewModel.PCBaseInfo.ParityBit)) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入485ParityBit", package, 0x43));
            }
            // Example: a delay of 500 is sent as { 0x01, 0xF4 }, which Service_RcvEvent reads back
            // as 500. Values above 65535 lose their high bits.
            if (viewModel.DevBaseInfo.Delay485 != viewModel.PCBaseInfo.Delay485)
            {
                //大的在前
                var package = new Library.Package.Package(0x44, new byte[] { (byte)((viewModel.PCBaseInfo.Delay485 >> 8) & 0xFF), (byte)(viewModel.PCBaseInfo.Delay485 & 0xFF) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入485延时", package, 0x44));
            }
            #endregion
            // Payload is the type byte followed by both 24-bit big-endian cycles. Example: 3600
            // and 60 become { t, 0x00, 0x0E, 0x10, 0x00, 0x00, 0x3C }.
            if (viewModel.DevBaseInfo.SendCycle != viewModel.PCBaseInfo.SendCycle || viewModel.DevBaseInfo.CollectCycle != viewModel.PCBaseInfo.CollectCycle)
            {
                var payload =new byte[]{ devType };
                payload = payload.Concat(new byte[] { (byte)((viewModel.PCBaseInfo.SendCycle >> 16) & 0xFF),
                (byte)((viewModel.PCBaseInfo.SendCycle >> 8) & 0xFF),
                (byte)(viewModel.PCBaseInfo.SendCycle & 0xFF),
                (byte)((viewModel.PCBaseInfo.CollectCycle >> 16) & 0xFF),
                (byte)((viewModel.PCBaseInfo.CollectCycle >> 8) & 0xFF),
                (byte)(viewModel.PCBaseInfo.CollectCycle & 0xFF)}).ToArray();
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入周期", new Library.Package.Package(0x50, payload), 0x50));
            }
            // Types 1 and 2 carry two values per setting, so alarms, thresholds and calibration go
            // out as one composite 0xFF frame. The other types send separate frames per value.
            if (devType == 0x01 || devType == 0x02)
            {
                if (viewModel.DevBaseInfo.MaxTemp != viewModel.PCBaseInfo.MaxTemp || viewModel.DevBaseInfo.MinTemp != viewModel.PCBaseInfo.MinTemp||
                    viewModel.DevBaseInfo.MaxHum != viewModel.PCBaseInfo.MaxHum || viewModel.DevBaseInfo.MinHum != viewModel.PCBaseInfo.MinHum)
                {
                    // Each block is { sub-command, devType, FreqPackage bytes }. Two blocks are
                    // joined, which is the layout the composite decoder reads at offsets 2 and 12.
                    var payload = new byte[] { 0x51, devType };
                    payload = payload.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.MaxTemp, viewModel.PCBaseInfo.MinTemp).ToBytes()).ToArray();

                    var payload2= new byte[] { 0x51, devType };
                    payload2 = payload2.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.MaxHum, viewModel.PCBaseInfo.MinHum).ToBytes()).ToArray();

                    var al = payload.Concat(payload2).ToArray();

                    // The composite frame starts with the byte length of both blocks. With
                    // eight-byte pairs that is 2 × (2 + 8) = 20, the byte Service_RcvEvent drops
                    // before decoding.
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("写入报警", new Library.Package.Package(0xFF, new byte[] { (byte)al.Length }.Concat(al).ToArray()),0xFF));
                }
                if (viewModel.DevBaseInfo.ThresholdTemp != viewModel.PCBaseInfo.ThresholdTemp || viewModel.DevBaseInfo.ThresholdHum != viewModel.PCBaseInfo.ThresholdHum)
                {
                    // Threshold composite: two { 0x53, devType, float bytes } blocks behind a
                    // length byte, matching the decoder's float offsets 2 and 8.
                    var payload = new byte[] { 0x53, devType };
                    payload = payload.Concat(Tool.Extend.ToBytes(viewModel.PCBaseInfo.ThresholdTemp)).ToArray();

                    var payload2 = new byte[] { 0x53, devType };
                    payload2 = payload2.Concat(Tool.Extend.ToBytes(viewModel.PCBaseInfo.ThresholdHum)).ToArray();

                    var al =payload.Concat(payload2).ToArray();

                    packages.Add(new Tuple<string, Library.Package.Package, byte>("写入阈值", new Library.Package.Package(0xFF, new byte[] { (byte)al.Length }.Concat(al).ToArray()),0xFF));
                }
                if (viewModel.DevBaseInfo.KCal != viewModel.PCBaseInfo.KCal || viewModel.DevBaseInfo.BCal != viewModel.PCBaseInfo.BCal||
                    viewModel.DevBaseInfo.KCal1 != viewModel.PCBaseInfo.KCal1 || viewModel.DevBaseInfo.BCal1 != viewModel.PCBaseInfo.BCal1)
                {
                    // Calibration composite: the KCal/BCal pair, then the KCal1/BCal1 pair, each
                    // with its own header.
                    var payload = new byte[] { 0x52, devType };
                    payload = payload.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.KCal, viewModel.PCBaseInfo.BCal).ToBytes()).ToArray();

                    var payload2= new byte[] { 0x52, devType };
                    payload2 = payload2.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.KCal1, viewModel.PCBaseInfo.BCal1).ToBytes()).ToArray();

                    var al=payload.Concat(payload2).ToArray();

                    packages.Add(new Tuple<string, Library.Package.Package, byte>("写入校准值", new Library.Package.Package(0xFF, new byte[] { (byte)al.Length }.Concat(al).ToArray()),0xFF));
                }

            }
            else
            {
                // For every other type, each changed pair or value is its own frame, prefixed by
                // devType. Temperature and humidity alarms are sent as two separate 0x51 frames.
                if (viewModel.DevBaseInfo.MaxTemp != viewModel.PCBaseInfo.MaxTemp || viewModel.DevBaseInfo.MinTemp != viewModel.PCBaseInfo.MinTemp)
                {
                    var payload = new byte[] { devType };
                    payload = payload.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.MaxTemp, viewModel.PCBaseInfo.MinTemp).ToBytes()).ToArray();
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("写入温度报警", new Library.Package.Package(0x51, payload), 0x51));
                }
                if ( viewModel.DevBaseInfo.MaxHum != viewModel.PCBaseInfo.MaxHum || viewModel.DevBaseInfo.MinHum != viewModel.PCBaseInfo.MinHum)
                {
                    var payload2 = new byte[] { devType };
                    payload2 = payload2.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.MaxHum, viewModel.PCBaseInfo.MinHum).ToBytes()).ToArray();
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("写入湿度报警", new Library.Package.Package(0x51, payload2), 0x51));
                }
                if (viewModel.DevBaseInfo.ThresholdTemp != viewModel.PCBaseInfo.ThresholdTemp)
                {
                    var payload = new byte[] { devType };
                    payload = payload.Concat(Tool.Extend.ToBytes(viewModel.PCBaseInfo.ThresholdTemp)).ToArray();
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("写入温度阈值", new Library.Package.Package(0x53, payload), 0x53));
                }
                if (viewModel.DevBaseInfo.ThresholdHum != viewModel.PCBaseInfo.ThresholdHum)
                {
                    var payload = new byte[] { devType };
                    payload = payload.Concat(Tool.Extend.ToBytes(viewModel.PCBaseInfo.ThresholdHum)).ToArray();
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("写入湿度阈值", new Library.Package.Package(0x53, payload), 0x53));
                }

                if (viewModel.DevBaseInfo.KCal != viewModel.PCBaseInfo.KCal|| viewModel.DevBaseInfo.BCal != viewModel.PCBaseInfo.BCal)
                {
                    var payload = new byte[] { devType };
                    payload = payload.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.KCal, viewModel.PCBaseInfo.BCal).ToBytes()).ToArray();
                    packages.Add(new Tuple<string, Library.Package.Package, byte>("写入校准值", new Library.Package.Package(0x52, payload), 0x52));
                }
            }

            
            // Pressure and light settings are compared for every type, not only types 5 and 6;
            // they are sent whenever the two sides differ, with devType as the first byte.
            if (viewModel.DevBaseInfo.ThresholdPressure != viewModel.PCBaseInfo.ThresholdPressure)
            {
                var payload = new byte[] { devType };
                payload = payload.Concat(Tool.Extend.ToBytes(viewModel.PCBaseInfo.ThresholdPressure)).ToArray();
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入压力阈值", new Library.Package.Package(0x53, payload), 0x53));
            }
            if (viewModel.DevBaseInfo.ThresholdLight != viewModel.PCBaseInfo.ThresholdLight)
            {
                var payload = new byte[] { devType };
                payload = payload.Concat(Tool.Extend.ToBytes(viewModel.PCBaseInfo.ThresholdLight)).ToArray();
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入光照阈值", new Library.Package.Package(0x53, payload), 0x53));
            }
            if (viewModel.DevBaseInfo.MaxLight != viewModel.PCBaseInfo.MaxLight || viewModel.DevBaseInfo.MinLight != viewModel.PCBaseInfo.MinLight)
            {
                var payload = new byte[] { devType };
                payload = payload.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.MaxLight, viewModel.PCBaseInfo.MinLight).ToBytes()).ToArray();
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入光照报警", new Library.Package.Package(0x51, payload), 0x51));
            }
            if (viewModel.DevBaseInfo.MaxPressure != viewModel.PCBaseInfo.MaxPressure || viewModel.DevBaseInfo.MinPressure != viewModel.PCBaseInfo.MinPressure)
            {
                byte[] payload = new byte[] { devType };
                payload = payload.Concat(new Library.Package.FreqPackage(viewModel.PCBaseInfo.MaxPressure, viewModel.PCBaseInfo.MinPressure).ToBytes()).ToArray();
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入压力报警", new Library.Package.Package(0x51, payload),0x51));
            }
            // Selector 0x01 addresses the second port, whose values Service_RcvEvent stores in the
            // rs232 fields. The encoding rules match the 485 writes above.
            if (viewModel.DevBaseInfo.rs232BT != viewModel.PCBaseInfo.rs232BT)
            {
                var package = new Library.Package.Package(0x40, new byte[] { 0x01, (byte)(Tool.SerialPortHelper.GetAllBaudRate().IndexOf(viewModel.PCBaseInfo.rs232BT) + 1) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入232比特率", package,0x40));
            }
            if (viewModel.DevBaseInfo.rs232DataBit != viewModel.PCBaseInfo.rs232DataBit)
            {
                var package = new Library.Package.Package(0x41, new byte[] { 0x01, (byte)(viewModel.PCBaseInfo.rs232DataBit == 7 ? 0x00 : 0x01) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入232数据率", package,0x41));
            }
            if (viewModel.DevBaseInfo.rs232StopBit != viewModel.PCBaseInfo.rs232StopBit)
            {
                var package = new Library.Package.Package(0x42, new byte[] { 0x01, (byte)(viewModel.PCBaseInfo.rs232StopBit == 1 ? 0x00 : 0x01) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入232停止", package,0x42));
            }
            if (viewModel.DevBaseInfo.rs232ParityBit != viewModel.PCBaseInfo.rs232ParityBit)
            {
                var package = new Library.Package.Package(0x43, new byte[] { 0x01, (byte)(Tool.SerialPortHelper.GetAllParityName().IndexOf(viewModel.PCBaseInfo.rs232ParityBit)) });
                packages.Add(new Tuple<string, Library.Package.Package, byte>("写入232ParityBit", package,0x43));
            }
            #region 脚本处理
            // Compares the eight script entries pairwise by position, so both lists must keep the
            // same order and count; each changed property becomes its own frame.
            for (int i = 0; i < viewModel.PCBaseInfo.ScriptInfoList.Count; i++)
            {
                if (viewModel.PCBaseInfo.ScriptInfoList[i].ScriptContent != viewModel.DevBaseInfo.ScriptInfoList[i].ScriptContent)
                {
                    var payload = Tool.Extend.ToArray(viewModel.PCBaseInfo.ScriptInfoList[i].ScriptContent);
                    // Payload is { content length + 1, index, content bytes }. For a two-byte
                    // content the first byte is 3, counting the index byte plus the content.
                    payload = new byte[] { (byte)(payload.Length + 1) }.Concat(new byte[] { (byte)(i) }).Concat(payload).ToArray();
                    packages.Add(new Tuple<string, Library.Package.Package, byte>($"设置脚本{i + 1}内容", new Library.Package.Package(0x30,payload),0x30));
                }
                if (viewModel.PCBaseInfo.ScriptInfoList[i].ScriptEnable != viewModel.DevBaseInfo.ScriptInfoList[i].ScriptEnable)
                {
                    // Enable state goes out as { index, 1 or 0 }, mirroring the 0x31 reply layout.
                    packages.Add(new Tuple<string, Library.Package.Package, byte>($"设置脚本{i + 1}开关", new Library.Package.Package(0x31,new byte[] { (byte)(i),(byte)(viewModel.PCBaseInfo.ScriptInfoList[i].ScriptEnable ? 0x01:0x00) }),0x31));
                }
                if (viewModel.PCBaseInfo.ScriptInfoList[i].ScriptTime != viewModel.DevBaseInfo.ScriptInfoList[i].ScriptTime)
                {
                    // The cycle goes out as the index followed by a 24-bit big-endian value.
                    // Values above 0xFFFFFF lose their high bits.
                    packages.Add(new Tuple<string, Library.Package.Package, byte>($"设置脚本{i + 1}周期", new Library.Package.Package(0x32,new byte[] {(byte)(i),
                        (byte)((viewModel.PCBaseInfo.ScriptInfoList[i].ScriptTime >> 16) & 0xFF),
                        (byte)((viewModel.PCBaseInfo.ScriptInfoList[i].ScriptTime >> 8) & 0xFF),
                        (byte)(viewModel.PCBaseInfo.ScriptInfoList[i].ScriptTime & 0xFF)}),0x32));
                }
                if (viewModel.PCBaseInfo.ScriptInfoList[i].ScriptType != viewModel.DevBaseInfo.ScriptInfoList[i].ScriptType)
                {
                    packages.Add(new Tuple<string, Library.Package.Package, byte>($"设置脚本{i + 1}类型", new Library.Package.Package(0x33, new byte[] {(byte)(i),
                    (byte)(viewModel.PCBaseInfo.ScriptInfoList[i].ScriptType)
                    } ),0x33));
                }
            }
            #endregion
            // The progress control is added on the UI thread before the background task starts
            // adding lines to it.
            Control.ShowProcessControl showProcessControl = new Control.ShowProcessControl();
            showProcessControl.CloseEvent += ShowProcessControl_CloseEvent;
            dia.Children.Add(showProcessControl);
            #endregion
            int all = 0;
            int success = 0;
            int fail = 0;
            // Sending runs on a pool thread so the window stays responsive. Each SendAsync call
            // blocks until its reply or its timeout, so the frames go out strictly in list order.
            Task.Run(()=> {
                foreach (var i in packages)
                {
                    all++;
                    showProcessControl.AddTxt(i.Item1+"...", Colors.Gray);
                    var reply = service.SendAsync(i.Item2,i.Item3);
                    if (reply == null)
                    {
                        fail++;
                        showProcessControl.AddTxt(i.Item1 + " 超时", Colors.Red);
                    }
                    else
                    {
                        showProcessControl.AddTxt(i.Item1 + " 成功", Colors.Green);
                        success++;
                    }
                }
                showProcessControl.AddTxt(string.Format("写入完成 总共{0} 成功 {1} 失败 {2}", all, success, fail), Colors.Gray);

                showProcessControl.SetBtnShow();
                // Polling resumes after the batch ends. If the list was empty, the summary shows 0
                // of 0 and polling resumes at once.
                IsSendRealTimePackage = true;
            });
            
        }

        #region text限制
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing a character outside 0-9, A-F and a-f by marking
            // the input handled, so the text box accepts hex digits only.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]");
            e.Handled = re.IsMatch(e.Text);
        }

        private void TextBox_PreviewTextInput_float(object sender, TextCompositionEventArgs e)
        {
            // e.Text is only the newly typed chunk, usually one character. A lone "-" and anything
            // ending in "." are let through so partial entries such as "-" or "3." can be typed;
            // other text is accepted only if it parses as a float.
            if (e.Text != null && !e.Text.EndsWith(".") && !(e.Text.StartsWith("-") && e.Text.Length == 1))
            {
                var isnum = float.TryParse(e.Text, out _);
                e.Handled = !isnum;
            }
            else
                e.Handled = false;
        }
        private void TextBox_PreviewTextInput_int(object sender, TextCompositionEventArgs e)
        {
            // Same scheme for integers: a lone minus sign is allowed, and any other chunk must
            // parse as an int.
            if (e.Text != null && !(e.Text.StartsWith("-") && e.Text.Length == 1))
            {
                var isnum = int.TryParse(e.Text, out _);
                e.Handled = !isnum;
            }
            else
                e.Handled = false;
        }
        #endregion

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Toggles the width of gjpz between 400 and 20 with a one-second bounce. While the
            // animation is holding its end value, Width reads as that value. If clicked
            // mid-animation the width is neither 400 nor 20, so the else branch animates from 20
            // up to 400.
            if (gjpz.Width == 400)
            {
                var animation = new DoubleAnimation();
                animation.From = 400;
                animation.To = 20;
                animation.Duration = new Duration(new TimeSpan(0, 0, 0, 1));
                animation.EasingFunction = new BounceEase()
                {
                    Bounces = 5,
                    EasingMode = EasingMode.EaseOut
                };
                gjpz.BeginAnimation(WidthProperty, animation);  // 开始动画  
            }
            else
            {
                var animation = new DoubleAnimation();
                animation.From = 20;
                animation.To = 400;
                animation.Duration = new Duration(new TimeSpan(0, 0, 0, 1));
                animation.EasingFunction = new BounceEase()
                {
                    Bounces = 5,
                    EasingMode = EasingMode.EaseOut
                };
                gjpz.BeginAnimation(WidthProperty, animation);  // 开始动画  
            }
        }

        /// <summary>
        /// Reset then reread: sends the reset frame first, then the same query list used at
        /// connect. Sync is switched on so the values read overwrite the PC side too.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            IsAllowSync = true;
            IsSendRealTimePackage = false;
            var packages = new List<Tuple<string, Library.Package.Package,byte>>();
            #region package
            packages.Add(new Tuple<string, Library.Package.Package, byte>("复位", new Library.Package.Package(0x04, new byte[] { 0x01 }),0x04));
            AddPackageByDevType(packages);
            #endregion
            #region task
            Control.ShowProcessControl showProcessControl = new Control.ShowProcessControl();
            showProcessControl.CloseEvent += ShowProcessControl_CloseEvent;
            dia.Children.Add(showProcessControl);
            #endregion
            int all = 0;
            int success = 0;
            int fail = 0;
            Task.Run(() =>
            {
                foreach (var i in packages)
                {
                    all++;
                    showProcessControl.AddTxt(i.Item1 + "...", Colors.Gray);
                    var reply = service.SendAsync(i.Item2,i.Item3);
                    // Only a missing reply to the first package, the reset, aborts the batch.
                    // Polling is resumed and the remaining queries are skipped; later timeouts are
                    // just counted.
                    if (all == 1 && reply == null)
                    {
                        showProcessControl.AddTxt("复位失败", Colors.Gray);
                        showProcessControl.SetBtnShow();
                        IsSendRealTimePackage = true;
                        return;
                    }
                    if (reply == null)
                    {
                        fail++;
                        showProcessControl.AddTxt(i.Item1 + " 超时", Colors.Red);
                    }
                    else
                    {
                        showProcessControl.AddTxt(i.Item1 + " 成功", Colors.Green);
                        success++;
                    }
                }
                showProcessControl.AddTxt(string.Format("读取完成 总共{0} 成功 {1} 失败 {2}", all, success, fail), Colors.Gray);
                showProcessControl.SetBtnShow();
                IsSendRealTimePackage = true;
            });
        }

        private void TextBoxPlSatrt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clamps the start frequency to the current end frequency when focus leaves. Text that
            // is not a number is left unchanged.
            var tb = sender as TextBox;
            if (int.TryParse(tb.Text, out int value))
            {
                if (value > viewModel.PCBaseInfo.EndFreq)
                    tb.Text = viewModel.PCBaseInfo.EndFreq.ToString();
            }
        }

        private void TextBoxPlEnd_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            // Clamps the end frequency so it is never below the start, the counterpart of the
            // start-frequency check.
            if (int.TryParse(tb.Text, out int value))
            {
                if (value < viewModel.PCBaseInfo.StartFreq)
                    tb.Text = viewModel.PCBaseInfo.StartFreq.ToString();
            }
        }

        private void TextBoxSendFreq_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (int.TryParse(tb.Text, out int value))
            {
                // Any power outside 0 to 22 is replaced with 22, including negative values.
                if (value < 0 || value > 22)
                    tb.Text = "22";
            }
        }

        private void TextBoxReSend_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (int.TryParse(tb.Text, out int value))
            {
                // A retry count outside 0 to 255 is reset to 0, which keeps it within the single
                // byte it is written as.
                if (value < 0 || value > 255)
                    tb.Text = "0";
            }
        }

        private void TextBoxCjCry_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (int.TryParse(tb.Text, out int value))
            {
                // The range checks and the send-cycle check both use the parsed value, so the
                // later check wins. Example: 100000 becomes 86400 and then, with a send cycle of
                // 3600, 3600. Input 5 becomes 20, because 5 is not above the send cycle.
                if (value < 10)
                    tb.Text = "20";
                else if (value > 86400)
                    tb.Text = "86400";

                if (value > viewModel.PCBaseInfo.SendCycle)
                    tb.Text = viewModel.PCBaseInfo.SendCycle.ToString();
            }
        }

        private void TextBoxFbCry_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (int.TryParse(tb.Text, out int value))
            {
                // The send cycle is kept at 10 or more, at most 86400, and not below the collect
                // cycle, the mirror of the collect-cycle check. Here too the last matching check
                // sets the text.
                if (value < 10)
                    tb.Text = "10";
                else if (value > 86400)
                    tb.Text = "86400";
                if (value < viewModel.PCBaseInfo.CollectCycle)
                    tb.Text = viewModel.PCBaseInfo.CollectCycle.ToString();
            }
        }

        /// <summary>
        /// Link test on frame 0x06 with data 0x00. The whole exchange runs on a pool thread, with
        /// polling paused until it ends.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            IsSendRealTimePackage = false;
            var request =new Tuple<string, Library.Package.Package,byte>("LoRa测试", new Library.Package.Package(0x06, new byte[] { 0x00 }), 0x06);
            #region task
            Control.ShowProcessControl showProcessControl = new Control.ShowProcessControl();
            showProcessControl.CloseEvent += ShowProcessControl_CloseEvent;
            dia.Children.Add(showProcessControl);
            #endregion
            Task.Run(() =>
            {
                showProcessControl.AddTxt(request.Item1 + "...", Colors.Gray);
                var reply = service.SendAsync(request.Item2, request.Item3);
                try
                {
                    // A null reply is reported as a link problem; the result line is shown only
                    // when a reply arrives.
                    if (reply == null)
                    {
                        showProcessControl.AddTxt("通信链路有问题", Colors.Red);

                    }
                    else
                    {
                        // Four bytes from offset 3: a 16-bit RSSI in BitConverter's byte order
                        // (little-endian on Windows), a signed SNR byte, and the SF. Example: {
                        // 0xB0, 0xFF, 0xFB, 0x07 } shows Rssi -80, Snr -5, SF 7.
                        var signal = Tool.Extend.SubArray(reply.Data, 3, 4);
                        showProcessControl.AddTxt($"Rssi:{BitConverter.ToInt16(signal, 0)}  Snr:{(sbyte)signal[2]}  SF:{signal[3]}", Colors.Green);
                        
                    }
                }
                catch(Exception err)
                {
                    // A reply too short for these offsets ends up here and is only logged. The
                    // button and polling are still restored below.
                    Tool.log4netHelper.Error(err);
                }

                showProcessControl.SetBtnShow();
                IsSendRealTimePackage = true;
            });
        }

        /// <summary>
        /// Serial-port test on frame 0x06 with data 0x01. The device reports each script's sent and
        /// received frames over one long exchange, and this handler pairs them up to count
        /// successes and failures.
        /// </summary>
        private void btn_485test_Click(object sender, RoutedEventArgs e)
        {
            IsSendRealTimePackage = false;
            var request = new Tuple<string, Library.Package.Package, byte>("485/232测试", new Library.Package.Package(0x06, new byte[] { 0x01 }), 0x06);
            #region task
            Control.ShowProcessControl showProcessControl = new Control.ShowProcessControl();
            showProcessControl.CloseEvent += ShowProcessControl_CloseEvent;
            dia.Children.Add(showProcessControl);
            #endregion
            Task.Run(() =>
            {
                showProcessControl.AddTxt(request.Item1 + "...", Colors.Gray);
                // The test needs at least one enabled PC-side script; otherwise it stops at once
                // and restores polling.
                if (!viewModel.PCBaseInfo.ScriptInfoList.ToList().Exists(i => i.ScriptEnable))
                {
                    showProcessControl.AddTxt("无脚本启用,测试停止", Colors.Gray);
                    showProcessControl.SetBtnShow();
                    IsSendRealTimePackage = true;
                    return;
                }
                // awaitingReply is true between a reported send and its matching receive. index is
                // the 1-based number of the script whose send was reported last.
                bool awaitingReply = false;
                var index = 0;
                var all = 0;
                var success = 0;
                var fail = 0;
                // enableList is a deferred LINQ query, so Count, Last and Max each read the
                // current ScriptEnable flags at the moment they are called.
                var enableList = viewModel.PCBaseInfo.ScriptInfoList.Where(i => i.ScriptEnable);
                all = enableList.Count();
                // The callback returns true to keep listening and false to end the exchange. The
                // limit is the largest enabled script cycle plus 2, times 1000; for a largest
                // cycle of 30 that gives 32000. A null reply means that limit passed.
                service.SendLongAsync(request.Item2, request.Item3, (reply) =>
                {
                    try
                    {
                        if (reply == null)
                        {
                            showProcessControl.AddTxt("测试超时", Colors.Red);
                            showProcessControl.SetBtnShow();
                            IsSendRealTimePackage = true;
                            return false;
                        }

                        // Only frames whose bytes 1 and 2 are 0x06 and 0x01 are test reports; any
                        // other frame is ignored and listening continues. Byte 3 is the 0-based
                        // script index and byte 4 the port, 0 for 485.
                        if (reply.Data[1] == 0x06 && reply.Data[2] == 0x01)
                        {
                            int i = reply.Data[3];
                          

                            // Byte 5 is 0 for a frame the device sent and nonzero for one it
                            // received. The frame data starts at byte 6.
                            if (reply.Data[5] == 0x00)
                            {
                                // A new send while the previous one is still unanswered counts the
                                // previous script as failed.
                                if (awaitingReply)
                                {
                                    fail++;
                                    showProcessControl.AddTxt($"脚本{index} 测试超时", Colors.Red);
                                }
                                showProcessControl.AddTxt($"发送 脚本{i + 1} 端口{(reply.Data[4]==0x00?"485":"232")} Data:{Tool.Extend.ToHexString(Tool.Extend.SubArray(reply.Data, 6, reply.Data.Length - 6))} ", Colors.Gray);
                                awaitingReply = true;
                                index = i+1;


                                return true;
                            }
                            else
                            {
                                awaitingReply = false;
                                success++;
                                showProcessControl.AddTxt($"接收 脚本{i+1} 端口{(reply.Data[4] == 0x00 ? "485" : "232")} Data:{Tool.Extend.ToHexString(Tool.Extend.SubArray(reply.Data, 6, reply.Data.Length - 6))} ", Colors.Green);

                                // The test ends when a receive arrives for the last enabled
                                // script, matched by comparing its title with the script prefix
                                // plus the 1-based index. This relies on the titles set up in the
                                // constructor.
                                if(enableList.Last().ScriptTitle== $"脚本{i + 1}")
                                {
                                    showProcessControl.AddTxt($"测试完成 总共:{all} 成功:{success} 失败:{fail}", Colors.BlueViolet);
                                    showProcessControl.SetBtnShow();
                                    IsSendRealTimePackage = true;
                                    return false;
                                }

                                return true;
                            }
                        }
                        return true;
                    }
                    catch(Exception err)
                    {
                        // A report too short for the indexes read above lands here. It is logged
                        // and the exchange stops, but the button and polling are not restored on
                        // this path.
                        Tool.log4netHelper.Error(err);
                        return false;
                    }
                }, (enableList.Max(i => i.ScriptTime) + 2)*1000);
            });
        }
    }
}
