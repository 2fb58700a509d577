/*
 * Runs the main window that offers three options, IRST, ISRT and ISCT, and passes the user's picks
 * to SetupFacade. The constructor calls InitializeRST, which closes the window on an unsupported
 * maker, RAID driver state, OS or chipset, then sets each option's start state from the config
 * file and registry. Each state lives in a CheckBox built in code, where null means not available;
 * the XAML element of the same name without the underscore shows it through Global.ChangeImage.
 * Clicks toggle the states; Apply confirms, hides the window and calls Start, which builds flags,
 * sets the restart count and runs setup.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management;
using System.ServiceProcess;

using SuperRAID.Setup;
using SuperRAID.Common;
using SuperRAID.Device;
using SuperRAID.Utilities;
using SuperRAID.ISRT;

using Microsoft.Win32;

namespace SuperRAID
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// SSD size from the config's RST SsdSize, divided by 1024 and rounded to one decimal; for
        /// example 61440 gives 60.0. InitializeRST may lower it by _dRamSize, and the click
        /// handlers compare it with 20.
        /// </summary>
        private double _ssdSize;
        /// <summary>
        /// RAM amount from the config's RST RAM entry, compared directly with _ssdSize in the same
        /// scale.
        /// </summary>
        private double _dRamSize;
        /// <summary>
        /// Whether the RST amount is automatic. It starts true, is replaced by the ShrinkSsd
        /// dialog's choice, and Apply writes it to the config as 1 or 0.
        /// </summary>
        private bool _autoChecked;
        /// <summary>
        /// True when the ISCT registry key exists but its PeriodicWakeEnabled value does not; Start
        /// passes it on as flag 9.
        /// </summary>
        private bool _fISCTSettings;
        /// <summary>
        /// Cached IRST registry result; the click handlers apply the IRST/ISRT exclusion only while
        /// it is false.
        /// </summary>
        private bool _fIRSTInstalled;
        /// <summary>
        /// Amount text from the ShrinkSsd dialog; Apply writes it as RST Amount only when
        /// _autoChecked is false.
        /// </summary>
        private string  _ramSize;
        /// <summary>
        /// State holders for the three options: true means picked, false means not picked and null
        /// means not available. Handlers toggle only non-null states. IsEnabled false marks an
        /// option fixed at startup, which the exclusion logic in the click handlers leaves alone.
        /// </summary>
        private CheckBox _chkIRST;
        private CheckBox _chkISRT;
        private CheckBox _chkISCT;

      
        public MainWindow()
        {
            InitializeComponent();

            InitializeRST();
        }


       

        /// <summary>
        /// Checks the platform and sets the start states. Each failed check shows a message, closes
        /// the window and returns, so no later step runs. The steps build on each other: later
        /// tests use IsChecked != false to catch a null that an earlier step set.
        /// </summary>
        private void InitializeRST()
        {
            string manufacturer = Global.GetManufacturer();
            string model = Global.GetModel();
            // Only the two listed manufacturer strings pass; any other value ends setup here.
            if(manufacturer != "PELRAVEL" && manufacturer != "SyvaNo")
            {
                MessageBox.Show("Not support this motherboard.");
                this.Close();
                return;
            }

            // SuperRAID.cfg is read from the folder that SettingsManager reports; Apply opens the
            // same path again.
            string cfgFile = String.Format("{0}\\SuperRAID.cfg",
	    	        SettingsManager.Instance.GetCurrentDirectory());
            
            IniFile iniFile = new IniFile(cfgFile);
            string satamode = iniFile.GetString("SATA Mode", "Current", "");
            // In RAID mode the window needs both the driver's registry value (CheckRegISRT) and an
            // RST DriverVer entry; other modes skip both checks.
            if(satamode == "RAID Mode")
            {
                if(!CheckRegISRT())
                {
                    MessageBox.Show("Please install Intel RAID driver.", "Warning");
                    this.Close();
                    return;
                }

                string drvVer = iniFile.GetString("RST", "DriverVer", "");
                if(drvVer == "") 
                {
                    MessageBox.Show("This version of RAID driver do not supported.", "Warning");
                    this.Close();
                    return;
                }                
            }

            _autoChecked = true;
            _ramSize = "";

            // Example: RAM 8 and SsdSize 61440 give _dRamSize 8 and _ssdSize 60.0, while SsdSize
            // 20000 gives 19.5.
            _dRamSize = iniFile.GetDouble("RST", "RAM", 0);
            double ssdSize = iniFile.GetDouble("RST", "SsdSize", 0);
            _ssdSize = Math.Round((ssdSize / 1024), 1);
            
            _chkIRST = new CheckBox();
            _chkIRST.IsChecked = false;
            _chkISRT = new CheckBox();
            _chkISRT.IsChecked = false;
            _chkISCT = new CheckBox();
            _chkISCT.IsChecked = false;

            bool fISCTInstalled = CheckRegISCT();
            bool fISCTSettingsExisted = CheckRegISCTSettings();
            _fISCTSettings = (fISCTInstalled && !fISCTSettingsExisted);

            _fIRSTInstalled = CheckRegIRST();
            

            OsVersion osVer = new OsVersion();
            string os = osVer.Os;
            // The OS name must equal one of four exact strings; any other text from OsVersion
            // closes the window.
            if (os != "Windows 7 64 bit" && os != "Windows 7" && os != "Windows 8 64 bit" && os != "Windows 8")
            {
                MessageBox.Show("This windows OS version can't be supported.", "Err");
                this.Close();
                return;
            }

            int chipset = iniFile.GetInt32("Chipset", "Value", 0);
            if (chipset != Chipset.Intel)
            {
                MessageBox.Show("This chipset can't be supported.", "Err");
                this.Close();
                return;
            }

            string product = iniFile.GetString("Product", "Value", "");
            // The product name decides which options exist. If it contains none of the listed
            // substrings, IRST and ISRT become null but stay enabled, so the later checks turn
            // them off. One of the first three fixes ISRT off. X79 or X99 changes the background
            // and hides the IRST and ISCT elements. The other listed names keep all options.
            if (product.IndexOf("H81") == -1
                && product.IndexOf("B85") == -1
                && product.IndexOf("Q85") == -1
                && product.IndexOf("Q87") == -1
                && product.IndexOf("Z87") == -1
                && product.IndexOf("H87") == -1
                && product.IndexOf("Z97") == -1
                && product.IndexOf("H97") == -1
                && product.IndexOf("X79") == -1
                && product.IndexOf("X99") == -1)
            {
                _chkIRST.IsChecked = null;
                _chkISRT.IsChecked = null;
            }
            else if (product.IndexOf("H81") != -1
                || product.IndexOf("B85") != -1
                || product.IndexOf("Q85") != -1)
            {
                _chkISRT.IsChecked = null;
                _chkISRT.IsEnabled = false;
            }
            else if (product.IndexOf("X79") != -1
                || product.IndexOf("X99") != -1)
            {
                Global.ChangeImage(this.image1, new Uri("pack://application:,,,/Res/X79bg.png"));
                this.chkIRST.Visibility = Visibility.Hidden;
                this.chkISCT.Visibility = Visibility.Hidden;
            }

            // enable is the config switch for IRST. An irstSetting of 1 is treated as finished and
            // shown with the _finish image.
            int enable = iniFile.GetInt32("IRST", "Value", 0);
            int irstSetting = iniFile.GetInt32("IRST Setting", "Value", 0);

            if (CheckRegIRST())
            {
                // IRST is finished, so the option is fixed. If the SSD left after RAM is 18.6 or
                // less, the RAM share is taken off _ssdSize and ISRT is fixed off; for example SSD
                // 24 and RAM 8 leave 16, so _ssdSize becomes 16.
                if (irstSetting == 1)
                {
                    _chkIRST.IsChecked = null;
                    _chkIRST.IsEnabled = false;
                    Global.ChangeImage(chkIRST, new Uri("pack://application:,,,/Res/Buttons/InteRapidStart_finish.png"));

                    if (_ssdSize - _dRamSize <= 18.6)
                    {
                        _ssdSize -= _dRamSize;
                        _chkISRT.IsChecked = null;
                        _chkISRT.IsEnabled = false;
                        Global.ChangeImage(chkISRT, new Uri("pack://application:,,,/Res/Buttons/IntelSmartResponse_disable.png"));
                    }
                }
                else
                {
                    // IRST is not finished: it is turned off when the config disables it, when RAM
                    // plus 1 exceeds the SSD (RAM 8 and SSD 8.5 give 9 > 8.5), or when the product
                    // check already set it to null.
                    if (enable == 0 || _dRamSize + 1 > _ssdSize || _chkIRST.IsChecked != false)
                    {
                        _chkIRST.IsChecked = null;
                        _chkIRST.IsEnabled = false;
                        Global.ChangeImage(chkIRST, new Uri("pack://application:,,,/Res/Buttons/InteRapidStart_disable.png"));
                    }
                }
            }
            else
            {
                // Without the IRST registry entry the same rule applies, except that the RAM test
                // is skipped when irstSetting is 1.
                if (enable == 0 || (_dRamSize + 1 > _ssdSize && irstSetting != 1) || _chkIRST.IsChecked != false)
                {
                    _chkIRST.IsChecked = null;
                    _chkIRST.IsEnabled = false;
                    Global.ChangeImage(chkIRST, new Uri("pack://application:,,,/Res/Buttons/InteRapidStart_disable.png"));
                }
            }

            // ISCT is off when the config disables it, and fixed as finished when both the ISCT
            // key and its PeriodicWakeEnabled value exist; otherwise its state is left unchanged.
            enable = iniFile.GetInt32("ISCT", "Value", 0);
            if (enable == 0)
            {
                _chkISCT.IsChecked = null;
                _chkISCT.IsEnabled = false;
                Global.ChangeImage(chkISCT, new Uri("pack://application:,,,/Res/Buttons/IntelSmartConnect_disable.png"));
            }
            else
            {
                if (fISCTInstalled)
                {
                    if (fISCTSettingsExisted)
                    {
                        _chkISCT.IsChecked = null;
                        _chkISCT.IsEnabled = false;
                        Global.ChangeImage(chkISCT, new Uri("pack://application:,,,/Res/Buttons/IntelSmartConnect_finish.png"));
                    }
                }
            }

            // ISRT is handled last, so it sees any reduction of _ssdSize above and any null set by
            // the product or IRST steps.
            enable = iniFile.GetInt32("ISRT", "Value", 0);
            string status = iniFile.GetString("SRT enablement", "Status", "");
            if (CheckRegISRT())
            {
                // SRT status "1" is shown as finished. If IRST is not finished and the SSD is
                // under RAM plus 1, the RAM share is taken off _ssdSize and IRST is turned off
                // too.
                if (status == "1")
                {
                    _chkISRT.IsChecked = null;
                    _chkISRT.IsEnabled = false;
                    Global.ChangeImage(chkISRT, new Uri("pack://application:,,,/Res/Buttons/IntelSmartResponse_finish.png"));

                    if (irstSetting != 1 && _ssdSize < _dRamSize + 1)
                    {
                        _ssdSize -= _dRamSize;
                        _chkIRST.IsChecked = null;
                        _chkIRST.IsEnabled = false;
                        Global.ChangeImage(chkIRST, new Uri("pack://application:,,,/Res/Buttons/InteRapidStart_disable.png"));
                    }
                }
                else
                {
                    // ISRT is not finished: it is turned off when the config disables it, when the
                    // SSD is under 18.6 (SsdSize 18432 gives 18.0), or when it is already null.
                    if (enable == 0 || ( _ssdSize < 18.6  || _chkISRT.IsChecked != false))
                    {
                        _chkISRT.IsChecked = null;
                        _chkISRT.IsEnabled = false;
                        Global.ChangeImage(chkISRT, new Uri("pack://application:,,,/Res/Buttons/IntelSmartResponse_disable.png"));
                    }
                }
            }
            else
            {
                if (enable == 0 || (_ssdSize < 18.6 || _chkISRT.IsChecked != false))
                {
                    _chkISRT.IsChecked = null;
                    _chkISRT.IsEnabled = false;
                    Global.ChangeImage(chkISRT, new Uri("pack://application:,,,/Res/Buttons/IntelSmartResponse_disable.png"));
                }
            }
        }

        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Writes the RST settings, asks the user to confirm any SATA mode change and the SSD data
        /// loss, then hides the window and starts setup. Cancel on any prompt returns with the
        /// window still shown.
        /// </summary>
        private void Apply()
        {
            bool? irst = _chkIRST.IsChecked;
            bool? isrt = _chkISRT.IsChecked;
            bool? isct = _chkISCT.IsChecked;

            // With no option picked, nothing is written or asked.
            if (irst != true && isrt != true && isct != true)
                return;

            if(irst == true)
            {
                string cfgFile = String.Format("{0}\\SuperRAID.cfg",
                    SettingsManager.Instance.GetCurrentDirectory());

                IniFile cfg = new IniFile(cfgFile);
                // Auto is written before the RAM check, so it stays in the config even when that
                // check stops Apply.
                cfg.WriteValue("RST", "Auto", _autoChecked ? 1 : 0);
                if (_autoChecked)
                {
                    // Automatic mode needs a nonzero RST RAM entry; without one, Apply shows an
                    // error and stops before any prompt.
                    int ram = cfg.GetInt32("RST", "RAM", 0);
                    if (ram == 0)
                    {
                        MessageBox.Show("無法取得memory(RAM).", "Err");
                        return;
                    }
                }
                else
                {
                    cfg.WriteValue("RST", "Amount", _ramSize);
                }
            }
            
            SataConfigure sataMode = new SataConfigure2();
            // A mode prompt appears when ISRT is picked outside RAID mode or IRST is picked in IDE
            // mode. It names RAID when ISRT is picked, else AHCI. For example, IRST alone in IDE
            // Mode asks for AHCI, while IRST alone in AHCI Mode asks nothing.
            if ((irst == true && isrt == true && sataMode.CurrentMode != "RAID Mode")
                || (irst == true && sataMode.CurrentMode == "IDE Mode")
                || (isrt == true && sataMode.CurrentMode != "RAID Mode"))
            {
                string msg = "Your system will be set to ???? mode,\nand it will restart when setup is done.\nContinue?";
                string mode = "AHCI";
                if(isrt == true) mode = "RAID";
                msg = msg.Replace("????", mode);
                MessageBoxResult result = MessageBox.Show(msg, "Warning", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                    return;
            }            

            if (isrt == true)
            {
                string msg = "All the data in SSD Drive will be destroyed.";
                MessageBoxResult result = MessageBox.Show(msg, "Warning", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                    return;
            }

            // The window is hidden, not closed, before setup starts.
            this.Hide();
            
            Start();
        }

        /// <summary>
        /// Packs the picks into 16 flags, all false at first. The named Item indices hold IRST,
        /// ISRT and a fresh IRST registry check, and the raw indices hold 2 for ISCT, 9 for
        /// _fISCTSettings and 12 for ISRT again. The restart count is set before SetupFacade.Run
        /// receives the flags.
        /// </summary>
        private void Start()
        {            
            bool? irst = _chkIRST.IsChecked;
            bool? isrt = _chkISRT.IsChecked;
            bool? isct = _chkISCT.IsChecked;

            BitArray bits = new BitArray(16);
            bits.SetAll(false);
            bits[(int)Item.RAPID_START] = irst == true;
            bits[(int)Item.SMART_ACCELERATION] = isrt == true;
            bits[2] = isct == true;
            bits[(int)Item.RAPID_START_SHRINK] = CheckRegIRST();
            bits[9] = _fISCTSettings;
            bits[12] = isrt == true;

            SetRestartCount();

            SetupFacade setup = new SetupFacade();
            setup.Run(bits);
        }

        /// <summary>
        /// Resets the restart count, then sets 5 when IRST and ISRT are both picked, 3 when exactly
        /// one of them is (ISCT does not change this), and 1 for ISCT alone. With nothing picked,
        /// the default stays.
        /// </summary>
        private void SetRestartCount()
        {
            bool irst = _chkIRST.IsChecked == true;
            bool isrt = _chkISRT.IsChecked == true;
            bool isct = _chkISCT.IsChecked == true;

            SettingsManager.Instance.SetRestartCountDefault();

            if (irst && isrt)
            {
                SettingsManager.Instance.SetRestartCount(5);
            }
            else if ((irst && !isrt) || (isrt && !irst))
            {
                SettingsManager.Instance.SetRestartCount(3);
            }
            else if (isct && !irst && !isrt)
            {
                SettingsManager.Instance.SetRestartCount(1);
            }            
        }

        /// <summary>
        /// True only when the uninstall entry exists under the native path or, failing that, the
        /// Wow6432Node path, and has a non-empty DisplayVersion.
        /// </summary>
        private bool CheckRegIRST()
        {            
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{3D073343-CEEB-4ce7-85AC-A69A7631B5D6}";
            RegistryKey rkInstaller = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            if (rkInstaller == null)
            {
                key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{3D073343-CEEB-4ce7-85AC-A69A7631B5D6}";
                rkInstaller = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            }
             
            if (rkInstaller != null)
            {
                string ver = (string)rkInstaller.GetValue("DisplayVersion", "");
                if (ver != "")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens HKLM in the 64-bit view when OsVersion.IsWow64 is true, else in the 32-bit view,
        /// and returns whether the IRST key under SOFTWARE has a LastKitInstalled value of any
        /// content.
        /// </summary>
        private bool CheckRegISRT()
        {
            RegistryKey rkInstaller = null;
            if(OsVersion.IsWow64())
            {
                rkInstaller = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                rkInstaller = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            object obj = null;
            RegistryKey baseKey = rkInstaller;
            rkInstaller = baseKey.OpenSubKey(@"SOFTWARE\Intel\IRST", false);
            // The base key is closed once the subkey is open; the subkey itself is closed after
            // its value is read.
            baseKey.Close();
            if (rkInstaller != null)
            {
                obj = rkInstaller.GetValue("LastKitInstalled", null);
                rkInstaller.Close();
            }
            return (obj != null);
        }

        /// <summary>
        /// True whenever the ISCT key exists in the default registry view; no value inside it is
        /// checked.
        /// </summary>
        private bool CheckRegISCT()
        {
            RegistryKey rkInstaller = null;
            rkInstaller = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel\Intel Smart Connect Technology");
            if (rkInstaller != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the 64-bit view whatever the OS; true only when the Always Updated subkey has a
        /// PeriodicWakeEnabled value.
        /// </summary>
        private bool CheckRegISCTSettings()
        {
            RegistryKey rkInstaller = null;
            {
                rkInstaller = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            rkInstaller = rkInstaller.OpenSubKey(@"SOFTWARE\Intel\Intel Smart Connect Technology\Always Updated");
            object obj = null;
            if (rkInstaller != null)
            {
                obj = rkInstaller.GetValue("PeriodicWakeEnabled", null);
            }
            if (obj != null)
            {
                return true;
            }
            return false;
        }





        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Lets the user drag the window by this border.
        /// </summary>
        private void border1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnApply_MouseEnter(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnApply, new Uri("pack://application:,,,/Res/Buttons/apply_over.png"));
        }

        private void btnApply_MouseLeave(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnApply, new Uri("pack://application:,,,/Res/Buttons/apply_default.png"));
        }

        /// <summary>
        /// Apply runs on button press; the release handler only restores the hover image.
        /// </summary>
        private void btnApply_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.ChangeImage(btnApply, new Uri("pack://application:,,,/Res/Buttons/apply_down.png"));
            Apply();
        }

        private void btnApply_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Global.ChangeImage(btnApply, new Uri("pack://application:,,,/Res/Buttons/apply_over.png"));
        }

        private void btnInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnInfo, new Uri("pack://application:,,,/Res/Buttons/info_over.png"));
        }

        private void btnInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            Global.ChangeImage(btnInfo, new Uri("pack://application:,,,/Res/Buttons/info_default.png"));
        }

        private void btnInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.ChangeImage(btnInfo, new Uri("pack://application:,,,/Res/Buttons/info_down.png"));
        }

        /// <summary>
        /// About opens on release as a modal dialog owned by this window.
        /// </summary>
        private void btnInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Global.ChangeImage(btnInfo, new Uri("pack://application:,,,/Res/Buttons/info_over.png"));
            About wnd = new About();
            wnd.Owner = this;
            wnd.ShowDialog();
        }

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
        }

        private void btnClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Global.ChangeImage(btnClose, new Uri("pack://application:,,,/Res/Buttons/close_over.png"));
            this.Close();
        }

        /// <summary>
        /// Toggles IRST only when it is available. The image is chosen from the old state, so a
        /// true state gets the unchecked image just before the flip.
        /// </summary>
        private void chkIRST_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_chkIRST.IsChecked != null)
            {

                string imgFile;
                imgFile = String.Format("pack://application:,,,/Res/Buttons/{0}",
                    ((bool)_chkIRST.IsChecked) ? "InteRapidStart_unchecked.png"
                        : "InteRapidStart_checked.png");
                Global.ChangeImage(chkIRST, new Uri(imgFile));
                _chkIRST.IsChecked = !_chkIRST.IsChecked;

                if ((bool)_chkIRST.IsChecked)
                {
                    // Picking IRST opens ShrinkSsd at a fixed offset from this window. OK stores
                    // its auto choice and amount; any other result undoes the pick.
                    ShrinkSsd wnShrink = new ShrinkSsd();
                    wnShrink.Owner = this;
                    wnShrink.Left = this.Left + 67;
                    wnShrink.Top = this.Top + 158;
                    bool? res = wnShrink.ShowDialog();
                    if (res == true)
                    {
                        _autoChecked = wnShrink.AutoChecked;
                        _ramSize = wnShrink.RamSize;
                    }
                    else
                    {
                        Global.ChangeImage(chkIRST, new Uri("pack://application:,,,/Res/Buttons/InteRapidStart_unchecked.png"));
                        _autoChecked = false;
                        _chkIRST.IsChecked = false;
                    }
                }


                // On an SSD of 20 or less, with IRST not installed and ISRT not fixed off, IRST
                // and ISRT exclude each other. Picking IRST makes a non-null ISRT unavailable;
                // otherwise ISRT goes back to unchecked.
                if(!_fIRSTInstalled && _ssdSize <= 20 && _chkISRT.IsEnabled)
                {
                    if ((bool)_chkIRST.IsChecked
                        && _chkISRT.IsChecked != null)
                    {
                        Global.ChangeImage(chkISRT, new Uri("pack://application:,,,/Res/Buttons/IntelSmartResponse_disable.png"));
                        _chkISRT.IsChecked = null;
                    }
                    else
                    {
                        Global.ChangeImage(chkISRT, new Uri("pack://application:,,,/Res/Buttons/IntelSmartResponse_unchecked.png"));
                        _chkISRT.IsChecked = false;
                    }
                }

            }

        }

        /// <summary>
        /// Toggles ISRT the same way as the IRST handler, but opens no dialog; the image again
        /// follows the old state.
        /// </summary>
        private void chkISRT_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_chkISRT.IsChecked != null)
            {
                string imgFile;
                imgFile = String.Format("pack://application:,,,/Res/Buttons/{0}",
                    ((bool)_chkISRT.IsChecked) ? "IntelSmartResponse_unchecked.png"
                        : "IntelSmartResponse_checked.png");
                Global.ChangeImage(chkISRT, new Uri(imgFile));
                _chkISRT.IsChecked = !_chkISRT.IsChecked;

                // This mirrors the IRST handler: an unavailable IRST option is left as it is.
                if (!_fIRSTInstalled && _ssdSize <= 20 && _chkIRST.IsEnabled)
                {
                    if ((bool)_chkISRT.IsChecked && _chkIRST.IsChecked != null)
                    {
                        Global.ChangeImage(chkIRST, new Uri("pack://application:,,,/Res/Buttons/InteRapidStart_disable.png"));
                        _chkIRST.IsChecked = null;
                    }
                    else
                    {
                        Global.ChangeImage(chkIRST, new Uri("pack://application:,,,/Res/Buttons/InteRapidStart_unchecked.png"));
                        _chkIRST.IsChecked = false;
                    }
                }

            }
        }

        /// <summary>
        /// Toggles ISCT only when it is available, without touching the other options.
        /// </summary>
        private void chkISCT_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_chkISCT.IsChecked != null)
            {
                string imgFile;
                imgFile = String.Format("pack://application:,,,/Res/Buttons/{0}",
                    ((bool)_chkISCT.IsChecked) ? "IntelSmartConnect_unchecked.png"
                        : "IntelSmartConnect_checked.png");
                Global.ChangeImage(chkISCT, new Uri(imgFile));
                _chkISCT.IsChecked = !_chkISCT.IsChecked;
            }
        }
    }
}
