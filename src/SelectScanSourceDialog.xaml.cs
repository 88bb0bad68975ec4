/*
 * Lets the user pick a scan type, quality, resolution and paper source. Each combo box fills
 * itself with a fixed list when loaded, and on a selection change it writes its choice into the
 * matching shared value imported from Utils.Common. OK keeps all choices. Cancel clears type,
 * quality and source and restores 300 dpi. Closing any other way clears only the paper source.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static TalreMex.Utils.Common;

namespace TalreMex
{
    /// <summary>
    /// Interaction logic for SelectScanSourceDialog.xaml
    /// </summary>
    public partial class SelectScanSourceDialog : Window
    {
        /// <summary>
        /// Static, so the flag is shared by every instance; the constructor resets it so each new
        /// dialog starts as not confirmed.
        /// </summary>
        static bool btnOKPressed;

        public SelectScanSourceDialog()
        {
            InitializeComponent();
            btnOKPressed = false;
            Closing += SelectScanSourceDialog_Closing;
        }

        /// <summary>
        /// Closing also runs after OK and Cancel call Close. It clears the source unless OK was
        /// pressed, and leaves the other shared values as last selected.
        /// </summary>
        private void SelectScanSourceDialog_Closing(object sender, CancelEventArgs e)
        {
            if (!btnOKPressed)
                SelectedScanerFeeder = null;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            btnOKPressed = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedScanerFeeder = null;
            SelectedScanQuality = null;
            SelectedScanType = null;
            // 300 matches the resolution list's default entry at index 2.
            SelectedResolution = 300;
            btnOKPressed = false;

            Close();

        }

        /// <summary>
        /// None sits at index 0, so index 1 preselects Grayscale.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var values = new List<string>();
            values.Add("None");
            values.Add("Grayscale");
            values.Add("Color");
            values.Add("Text");
            (sender as ComboBox).ItemsSource = values;
            (sender as ComboBox).SelectedIndex = 1;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedScanType = (sender as ComboBox).SelectedItem as string;
        }

        private void cmbScQuality_Loaded(object sender, RoutedEventArgs e)
        {
            var values = new List<string>();
            values.Add("None");
            values.Add("Minimize size");
            values.Add("Maximize quality");
            values.Add("Best preview");
            
            (sender as ComboBox).ItemsSource = values;
            (sender as ComboBox).SelectedIndex = 1;
        }

        private void cmbScQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedScanQuality = (sender as ComboBox).SelectedItem as string;
        }

        private void cmbScResolution_Loaded(object sender, RoutedEventArgs e)
        {
            var values = new List<string>();
            values.Add("96");
            values.Add("150");
            values.Add("300");
            values.Add("600");

            (sender as ComboBox).ItemsSource = values;
            (sender as ComboBox).SelectedIndex = 2;
        }

        private void cmbScResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every item is a numeric string, so parsing succeeds whenever an item is selected;
            // "600" becomes 600.
            SelectedResolution = int.Parse((sender as ComboBox).SelectedItem as string);
        }

        private void cmbPaperSource_Loaded(object sender, RoutedEventArgs e)
        {
            var values = new List<string>();
            values.Add("Flatbed");
            values.Add("Feeder");

            (sender as ComboBox).ItemsSource = values;
            (sender as ComboBox).SelectedIndex = 0;
        }

        private void cmbPaperSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedScanerFeeder = (sender as ComboBox).SelectedItem as string;
        }
    }
}
