using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using SuperRAID.Common;

namespace SuperRAID
{
    /// <summary>
    /// About.xaml 的互動邏輯
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it reads the named elements and the window
            // Width and Height that the XAML sets.
            LayoutComponent();
            this.ShowInTaskbar = false;
            // The key is opened read-only. When the key is missing the result is null, and the
            // label shows only the "Version : " prefix.
            RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\PELRAVEL\\Smart Utilities");
            string strVersion = "Version : ";
            if (subKey != null)
            {
                // The empty default covers a key that lacks the value, so the label then reads
                // just "Version : ".
                strVersion += (string)subKey.GetValue("AppVersion", "");
                subKey.Close();
            }
            labelVersion.Content = strVersion;
            labelCopyright.Content = "Copyright © 2015 SyvaNo INT\'L CO., LTD.";
            labelReserved.Content = "All Rights Reserved.";
            labelWebSite.Content = @"http://www.pelravel.com/";
        }

        /// <summary>
        /// Pins the four corner images to the window corners, stretches the edge pieces between
        /// them and fills the middle with border1. For example, a 400-wide window with 20-wide
        /// upper corners gives U a left of 20 and a width of 360.
        /// </summary>
        private void LayoutComponent()
        {
            Canvas.SetLeft(ULC, 0);
            Canvas.SetTop(ULC, 0);

            Canvas.SetLeft(LLC, 0);
            Canvas.SetTop(LLC, this.Height - LLC.Height);

            Canvas.SetLeft(URC, this.Width - URC.Width);
            Canvas.SetTop(URC, 0);

            Canvas.SetLeft(LRC, this.Width - LRC.Width);
            Canvas.SetTop(LRC, this.Height - LRC.Height);

            Canvas.SetLeft(U, ULC.Width);
            Canvas.SetTop(U, 0);
            U.Width = this.Width - (ULC.Width + URC.Width);

            Canvas.SetLeft(D, LLC.Width);
            Canvas.SetTop(D, Canvas.GetTop(LLC));
            D.Width = this.Width - (LLC.Width + LRC.Width);

            Canvas.SetLeft(L, 0);
            Canvas.SetTop(L, Canvas.GetTop(ULC) + ULC.Height);
            L.Height = this.Height - (ULC.Width + LLC.Width);

            Canvas.SetLeft(R, Canvas.GetLeft(URC));
            Canvas.SetTop(R, Canvas.GetTop(URC) + URC.Height);
            R.Height = this.Height - (URC.Height + LRC.Height);

            Canvas.SetLeft(border1, Canvas.GetLeft(ULC) + ULC.Width);
            Canvas.SetTop(border1, Canvas.GetLeft(ULC) + ULC.Height);
            border1.Width = this.Width - (ULC.Width + URC.Width);
            border1.Height = this.Height - (ULC.Height + LLC.Height);

            // Places the OK button just above and left of the lower-right corner piece,
            // overlapping that piece by 2 across and 8 down.
            Canvas.SetLeft(btnOK, Canvas.GetLeft(LRC) - btnOK.Width + 2);
            Canvas.SetTop(btnOK, Canvas.GetTop(LRC) - btnOK.Height + 8);
        }

        private void btnOK_MouseEnter(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnOK, new Uri("pack://application:,,,/Res/Buttons/OK_over.png"));
        }

        private void btnOK_MouseLeave(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnOK, new Uri("pack://application:,,,/Res/Buttons/OK_default.png"));
        }

        private void btnOK_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.ChangeImage(btnOK, new Uri("pack://application:,,,/Res/Buttons/OK_down.png"));
        }

        private void btnOK_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing on release rather than on press means the pressed image stays visible while
            // the button is held.
            Global.ChangeImage(btnOK, new Uri("pack://application:,,,/Res/Buttons/OK_over.png"));
            this.Close();
        }

        private void labWebSite_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // Hands the address to explorer.exe rather than starting a browser by name.
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "explorer.exe";
            info.Arguments = " http://www.pelravel.com/";
            Process p = new Process();
            p.StartInfo = info;
            p.Start();

        }

        private void labelWebSite_Click(object sender, RoutedEventArgs e)
        {

        }

        private void labelWebSite_MouseEnter(object sender, MouseEventArgs e)
        {
            {
                labelWebSite.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 150, 255));
            }
        }

        private void labelWebSite_MouseLeave(object sender, MouseEventArgs e)
        {
            labelWebSite.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
        }
    }
}
