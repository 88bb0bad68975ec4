/*
 * Lists the device names held as keys in the shared myScaners collection and stores the one the
 * user confirms in SelectedScanerCamera; Cancel or any other close leaves it null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WiaDotNet;
using static TalreMex.Utils.Common;

namespace TalreMex
{
    /// <summary>
    /// Interaction logic for SelectScanerCamera.xaml
    /// </summary>
    public partial class SelectScanerCamera : Window
    {
        /// <summary>
        /// Static flag shared by all instances and reset in the constructor; it tells Closing
        /// whether OK ended the dialog.
        /// </summary>
        static bool btnOKPressed;

        public SelectScanerCamera()
        {
            InitializeComponent();
            btnOKPressed = false;
            Closing += SelectScanerCamera_Closing;

            var sList = new List<string>();
            var m = new WiaManager();

            foreach (var item in myScaners)
            {
                sList.Add(item.Key.ToString());
            }

            lstScanners.ItemsSource = sList;
            // Preselects the first device, or nothing when the list is empty.
            lstScanners.SelectedItem = ((List<string>)lstScanners.ItemsSource).FirstOrDefault();
            lstScanners.SelectionChanged += LstScanners_SelectionChanged;
            lstScanners.Focus();
        }

        private void SelectScanerCamera_Closing(object sender, CancelEventArgs e)
        {
            if (!btnOKPressed)
                SelectedScanerCamera = null;
        }

        private void LstScanners_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Null when no device is selected, the same value a cancel leaves.
            SelectedScanerCamera = lstScanners.SelectedItem?.ToString();
            btnOKPressed = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedScanerCamera = null;
            btnOKPressed = false;

            Close();

        }
    }
}
