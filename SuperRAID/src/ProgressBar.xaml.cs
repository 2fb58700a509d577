/*
 * A window that, once built, shows a fixed installing message and a count of 3.
 */
using System.Windows;
using System.Windows.Controls;

namespace SuperRAID
{
    public partial class ProgressBar : Window
    {
        public ProgressBar()
        {
            InitializeComponent();
            labelMessage.Content = "Intel Smart Connect Technology installing.....";
            labelCount.Content = 3;
        }
    }
}
