/*
 * Gives each item a template that returns the item itself, cast to ContentView, as its view.
 */
using Xamarin.Forms;

namespace HiveMonitoring
{
    public class GraphPageTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return new DataTemplate(() =>
            {
                // An item that is not a ContentView throws InvalidCastException when the template
                // is created.
                return (ContentView)item;
            });
        }
    }
}
