using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace TalreMex
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            lblVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lblCopy.Content = lblCopy.Content.ToString().Replace("#YEAR#", DateTime.Now.Year.ToString());
        }

        private void	Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
       
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link is started as a new process, and marking the event handled stops the window
            // from also navigating to it.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
