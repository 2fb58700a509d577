using System.Windows;
using System.Windows.Controls;

namespace SuperRAID
{
    /// <summary>
    /// Interaction logic for Loading.xaml
    /// </summary>    
    
    public partial class Loading : Window
    {
        /// <summary>
        /// Borderless splash that App.OnStartup shows while it waits for the service; App closes it
        /// again.
        /// </summary>
        public Loading()
        {
            InitializeComponent();
        }
    }
}
