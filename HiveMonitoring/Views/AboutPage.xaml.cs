/*
 * About page that binds to itself and exposes two things to its XAML: a command that opens a URL
 * string with the system launcher, and a version line built from a translated label plus the app
 * version and build.
 */
using System;
using System.Windows.Input;
using HiveMonitoring.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace HiveMonitoring.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();

            // A malformed url string makes the Uri constructor throw before the launcher is
            // called.
            OpenUrl = new Command<string>(url => { Launcher.OpenAsync(new Uri(url)); });
            // Set after OpenUrl is assigned so that bindings to the command resolve on the first
            // pass.
            BindingContext = this;
        }

        ICommand _openUrl;
        public ICommand OpenUrl
        {
            get { return _openUrl; }
            private set
            {
                if (Equals(_openUrl, value)) return;
                _openUrl = value;
                OnPropertyChanged(nameof(OpenUrl));
            }
        }

        public string VersionSection
        {
            // Built again on each read, e.g. the translated label then " 1.4 (27)" for version
            // 1.4, build 27.
            get { return "lblAboutVersion".Translate() + " " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")"; }
        }
    }
}
