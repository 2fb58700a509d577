/*
 * A dialog for choosing automatic or manual sizing, drawn as a custom frame of images on a Canvas.
 * It reads the RAM value and SSD size from SuperRAID.cfg and pre-fills the size box. In manual
 * mode it accepts only a number below the rounded SSD size and above the RAM value; otherwise it
 * grows the window once to show a warning. OK sets DialogResult true and Close sets it false, and
 * the caller then reads AutoChecked and RamSize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

//新增
using SuperRAID.Utilities;
using System.Text.RegularExpressions;

namespace SuperRAID
{   
    /// <summary>
    /// Interaction logic for ShrinkSsd.xaml
    /// </summary>
    public partial class ShrinkSsd : Window
    {   
        //SSD 大小
        double ssdSize = 0;

        // 是否有勾選radio button
        bool autoChecked = true;

        /// <summary>
        /// The RAM value from SuperRAID.cfg, 0 when absent; a manual entry must be larger than it.
        /// </summary>
        int ramSize = 0;
        /// <summary>
        /// True until the manual image is clicked; the auto image sets it back.
        /// </summary>
        public bool AutoChecked{ get{return autoChecked;} }
        // 輸入 SSD size (GB)
        public String RamSize{ get { return textRamSize.Text; ; } }

        /// <summary>
        /// True while the pointer is over OK, so that releasing the button restores the hover image
        /// only when the pointer is still there.
        /// </summary>
        private bool fMouseEnter = false;

        public ShrinkSsd()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets named elements that exist only once
            // the XAML is loaded.
            MyInitialize();
        }

        private void MyInitialize()
        {
            LayoutComponent();

            // 讀取 SuperRAID.cfg =================================
            string filePath = string.Format("{0}\\SuperRAID.cfg", SuperRAID.Common.SettingsManager.Instance.GetCurrentDirectory());
            Utilities.IniFile iniFile = new Utilities.IniFile(filePath);

            ramSize = iniFile.GetInt32("RST", "RAM", 0);
            // Pre-fills the smallest value CheckRamSize accepts, e.g. RAM 8 shows "9".
            textRamSize.Text = Convert.ToString(ramSize + 1);

            double sizeTmp = iniFile.GetDouble("RST", "SsdSize", 0);
            // Divides the stored size by 1024 and keeps one decimal, e.g. 122104 gives 119.2.
            ssdSize = Math.Round(sizeTmp / 1024, 1);


            autoChecked = true;
            fMouseEnter = false;
        }

        /// <summary>
        /// Places the four corner images, stretches the edge strips and content border between
        /// them, and anchors both buttons to corners. All positions come from the current Width and
        /// Height, so this has to run again whenever the window is resized.
        /// </summary>
        private void LayoutComponent()
        {
            //set left up corner point (0, 0)
            Canvas.SetLeft(this.ULC, 0);
            Canvas.SetTop(this.ULC, 0);

            //set left bottom corner point (0, this.Heigth - LLC.Heigth)
            Canvas.SetLeft(this.LLC, 0);
            // E.g. a Height of 300 and an LLC height of 20 put LLC's top at 280.
            Canvas.SetTop(this.LLC, this.Height - LLC.Height);

            //set right up corner point (this.Width - URC.Width, 0)
            Canvas.SetLeft(this.URC, this.Width - URC.Width);
            Canvas.SetTop(this.URC, 0);

            //set right bottom corner point (this.Width - LRC.Width, this.Height - LRC.Height)
            Canvas.SetLeft(this.LRC, this.Width - LRC.Width);
            Canvas.SetTop(this.LRC, this.Height - LRC.Height);

            //set Up-center
            Canvas.SetLeft(this.U, (ULC.Width));
            Canvas.SetTop(this.U, (0));
            // The top strip fills the gap between the two top corners.
            U.Width = this.Width - (ULC.Width + (URC.Width));

            //set Down-center
            Canvas.SetLeft(this.D, (LLC.Width));
            Canvas.SetTop(this.D, (Canvas.GetTop(LLC)));
            D.Width = this.Width - (LLC.Width + (LRC.Width));

            //set Left-center
            Canvas.SetLeft(this.L, (0));
            Canvas.SetTop(this.L, Canvas.GetTop(ULC) + (ULC.Height));
            L.Height = this.Height - (ULC.Width + (LLC.Width));

            //set Right-center
            Canvas.SetLeft(this.R, Canvas.GetLeft(URC));
            Canvas.SetTop(this.R, Canvas.GetTop(URC) + (URC.Height));
            R.Height = this.Height - (URC.Height + (LRC.Height));

            //set Content layout
            Canvas.SetLeft(border1, Canvas.GetLeft(ULC) + ULC.Width);
            Canvas.SetTop(border1, Canvas.GetLeft(ULC) + ULC.Height);
            border1.Width = this.Width - (ULC.Width + (URC.Width));
            border1.Height = this.Height - (ULC.Height + (LLC.Height));

            //set button layout

            Canvas.SetLeft(btnClose, (Canvas.GetLeft(URC) - btnClose.Width + 10));
            // Close is placed by fixed pixel offsets from the top-right corner.
            Canvas.SetTop(btnClose, (Canvas.GetTop(URC) + btnClose.Height - 8));

            // OK is placed by fixed pixel offsets from the bottom-right corner.
            Canvas.SetLeft(btnOK, (Canvas.GetLeft(LRC) - btnOK.Width + (2)));
            Canvas.SetTop(btnOK, (Canvas.GetTop(LRC) - btnOK.Height + (8)));
        }

        private bool CheckSsdSize()
        {
            String ramTemp = textRamSize.Text;
            // The entry is compared against the SSD size rounded to a whole number, e.g. 119.2
            // becomes 119, so 118 passes and 119 fails.
            double ssdCheckVal = Math.Round(ssdSize, 0);

            // Text that is no number, such as pasted letters or a space between digits, fails.
            double ramValue;
            bool fCheck = double.TryParse(ramTemp, out ramValue) && ramValue < ssdCheckVal;

            return fCheck;
        }

        private bool CheckRamSize()
        {
            int ramTemp = Convert.ToInt32(textRamSize.Text);

            // The test is strictly greater, e.g. with RAM 8 an entry of 8 fails and 9 passes.
            return ramTemp > ramSize;
        }

        /// <summary>
        /// Both check images share this handler and tell themselves apart by Name. Choosing manual
        /// reveals the size box and its label, and choosing auto leaves them shown.
        /// </summary>
        private void chkAutoAndManual_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image image = (Image)sender;

            if (image.Name == "chkAuto")
            {
                Global.ChangeImage(chkAuto, new Uri("pack://application:,,,/Res/ShrinkSSd/check box_down.png"));
                Global.ChangeImage(chkManual, new Uri("pack://application:,,,/Res/ShrinkSSd/check box_default.png"));
                autoChecked = true;
            }
            else
            {
                Global.ChangeImage(chkManual, new Uri("pack://application:,,,/Res/ShrinkSSd/check box_down.png"));
                Global.ChangeImage(chkAuto, new Uri("pack://application:,,,/Res/ShrinkSSd/check box_default.png"));

                //visibility
                if (textRamSize.IsVisible == false)
                {
                    textRamSize.Visibility = Visibility.Visible;
                    label1.Visibility = Visibility.Visible;
                }

                autoChecked = false;
            }
        }

        private bool IsTextAllowed(String text) // 限制只能為數字
        {
            Regex re = new Regex("[^0-9]");

            // Returns true when any character falls outside 0 to 9, so a true result means the
            // text is rejected.
            return re.IsMatch(text);
        }

        private void textRamSize_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, e.g. "a" is rejected and "7" goes
            // through.
            e.Handled = IsTextAllowed(e.Text);
        }

        // 離開 按鈕
        private void btnClose_MouseEnter(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnClose, new Uri("pack://application:,,,/Res/Buttons/close_over.png"));
        }
        private void btnClose_MouseLeave(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnClose, new Uri("pack://application:,,,/Res/Buttons/close_default.png"));
        }
        private void btnClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.ChangeImage(btnClose, new Uri("pack://application:,,,/Res/Buttons/close_down.png"));
            // Setting DialogResult closes a window shown with ShowDialog and returns false to the
            // caller.
            this.DialogResult = false;
        }

        // OK 按鈕
        private void btnOK_MouseEnter(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnOK, new Uri("pack://application:,,,/Res/Buttons/OK_over.png"));
            fMouseEnter = true;
        }
        private void btnOK_MouseLeave(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnOK, new Uri("pack://application:,,,/Res/Buttons/OK_default.png"));
            fMouseEnter = false;
        }
         private void btnOK_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event fires before MouseLeftButtonDown, so the pressed image shows
            // before the input is checked.
            Global.ChangeImage(btnOK, new Uri("pack://application:,,,/Res/Buttons/OK_down.png"));
        }
        // 確認輸入&檢查
        private void btnOK_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In automatic mode nothing is checked and the dialog closes with true.
            if(!autoChecked)
            {
                // The empty check runs first, so an empty box gets its own message. Text that is
                // no number fails the SSD check, and the RAM check, which would throw on it, is
                // then skipped.
                if(textRamSize.Text == "")
                {
                    MessageBox.Show("不能為空白!", "Err");
                    return;
                }
                bool checkSsd = CheckSsdSize();
                
                if(checkSsd == false || CheckRamSize() == false)
                {
                    // Grows the window by 110 by 32 only the first time the warning appears, then
                    // runs the layout again so the frame fits the new size.
                    if(textWarnMessage.IsVisible == false)
                    {
                        Width = Width + 110;
                        Height = Height + 32;

                        LayoutComponent();
                        textWarnMessage.Visibility = Visibility.Visible;
                    }
                    // The SSD message wins; the RAM message appears only when the SSD check
                    // passed.
                    if (checkSsd == false)
                    {
                        textWarnMessage.Text = "Enter the size of the required partition error\nIt should be at least less than the size of the SSD\ninstalled on the system.";
                    }
                    else
                    {
                        textWarnMessage.Text = "Enter the size of the required partition error\nIt should be at least greater than the size of the DRAM memory\ninstalled on the system.";
                    }
                    return;
                }
            }
            this.DialogResult = true;
        }
        private void btnOK_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // MouseLeave already set the default image when the pointer left, so only a release
            // over the button restores the hover image.
            if (fMouseEnter)
            {
                Global.ChangeImage(btnOK, new Uri("pack://application:,,,/Res/Buttons/OK_over.png"));
            }
        }
    }
}
