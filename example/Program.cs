// The Android OS's part: starts the app's main activity, prints what its first screen shows, and stops the activity
// once standard input closes.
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

var page = Application.Current.MainPage is Shell shell ? shell.CurrentPage : Application.Current.MainPage;
Console.WriteLine($"== {page.Title}");
foreach (var element in ((IElementController)page).Descendants().OfType<VisualElement>().Where(e => e.IsVisible))
    Console.WriteLine(element is Label label ? label.Text : element is ListView list ? string.Join("\n", list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()) : null);

while (Console.ReadLine() != null)
{
}
os.CallActivityOnStop(activity);
