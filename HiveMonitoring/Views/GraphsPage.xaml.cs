/*
 * Hosts the graphs and a hive picker, and overlays a focused copy of a graph on request. When any
 * MultiGraphView sends "GraphFocused", a non-focusable copy with the sender's lines and interval
 * goes into a placeholder and fades in. Tapping the overlay or pressing back fades it out and
 * empties it. Back also closes an open hive picker before it falls through to normal navigation.
 * _graphFocused is how the back handler knows an overlay is showing.
 */
using System.Threading.Tasks;
using HiveMonitoring.Controls;
using HiveMonitoring.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphsPage : ContentPage
    {
        private bool _graphFocused;

        public GraphsPage()
        {
            InitializeComponent();

            MessagingCenter.Subscribe<MultiGraphView>(this, "GraphFocused", sender =>
            {
                // The copy shares the sender's lines and is not focusable.
                var graph = new MultiGraphView
                {
                    Lines = sender.Lines,
                    Focusable = false,
                    VerticalOptions = LayoutOptions.Center
                };

                GraphPlaceholder.Children.Add(graph);
                graph.MinimumHeightRequest = 250;

                FocusedGraphGrid.IsVisible = true;
                GraphPlaceholder.IsVisible = true;
                GraphBackground.IsVisible = true;

                // Opacity starts at 0 so the grid visibly fades in; it stops at 0.8, while the
                // placeholder and background reach full opacity.
                FocusedGraphGrid.Opacity = 0;

                graph.ChangeInterval(sender.Interval, false);

                FocusedGraphGrid.FadeTo(0.8, 250, null);
                GraphPlaceholder.FadeTo(1, 250, null);
                GraphBackground.FadeTo(1, 250, null);

                // Set immediately, since the fades above are not awaited.
                _graphFocused = true;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The graphs load on a hive change, and the hive may have been selected before this page
            // existed: reloading the hives selects it again, as the graph pages' pull-to-refresh does.
            HiveManager.Instance.Refresh(false);
        }

        private void TitleBarOnTapped(object sender, System.EventArgs e)
        {
            HivePicker.Toggle();
        }

        private async void TapGestureRecognizer_OnTapped(object sender, System.EventArgs e)
        {
            await HideFocusedGraph();
        }

        private async Task HideFocusedGraph()
        {
            // All three fades run together; the views are hidden and the copy removed only after
            // they finish, so the next focus starts with an empty placeholder.
            await Task.WhenAll(
                FocusedGraphGrid.FadeTo(0, 250, null),
                GraphPlaceholder.FadeTo(0, 250, null),
                GraphBackground.FadeTo(0, 250, null)
            );

            FocusedGraphGrid.IsVisible = false;
            GraphPlaceholder.IsVisible = false;
            GraphBackground.IsVisible = false;

            GraphPlaceholder.Children.Clear();

            _graphFocused = false;
        }

        protected override bool OnBackButtonPressed()
        {
            if (_graphFocused)
            {
                // Not awaited because this override is synchronous; returning true consumes the
                // back press while the overlay fades out.
                HideFocusedGraph();
                return true;
            }

            // An open hive picker is closed next, before back navigates away.
            if (HivePicker.IsVisible)
            {
                HivePicker.Deactivate();
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
