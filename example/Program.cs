// The Android OS's part: starts the app's main activity, prints what its first screen shows (again on each input line),
// and stops the activity once standard input closes.
using System;
using System.Linq;
using Android.App;
using HiveMonitoring.Droid;
using Xamarin.Forms;

var activity = new MainActivity();
var os = new Instrumentation();
os.CallActivityOnCreate(activity, null);
os.CallActivityOnStart(activity);
os.CallActivityOnResume(activity);
do
{
    var page = Application.Current.MainPage is Shell shell ? shell.CurrentPage : Application.Current.MainPage;
    Console.WriteLine($"== {page.Title}");
    foreach (var label in ((IElementController)page).Descendants().OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)))
        Console.WriteLine(label.Text);
}
while (Console.ReadLine() != null);
os.CallActivityOnStop(activity);
