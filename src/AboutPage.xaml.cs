/*
 * Shows the about page. It appends the running assembly's version to the version text and opens a
 * web page in the phone browser when the hyperlink is tapped.
 */
using System;
using System.Reflection;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace PhotoBooth
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();

            AssemblyName AssemblyInfo = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            VersionTextBlock.Text += AssemblyInfo.Version.Major + "." + AssemblyInfo.Version.Minor;
        }

        private void HyperlinkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.Uri = new System.Uri("http://www.appmaker.example");
                webBrowserTask.Show();
            }
            catch { }
        }
    }
}
