// Stand-in for the WPF plot control, which is not served here. It attaches itself to the plot
// model it is given, as that model's plot view, and updates the model when it is attached and
// when the model asks for a redraw, so that the model's axes are set up; it shows no chart.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        private PlotModel actualModel;

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotView view = (PlotView)d;
            ((IPlotModel)view.actualModel)?.AttachPlotView(null);
            view.actualModel = (PlotModel)e.NewValue;
            ((IPlotModel)view.actualModel)?.AttachPlotView(view);
            view.InvalidatePlot(true);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            ((IPlotModel)actualModel)?.Update(updateData);
        }

        // Nothing is drawn, so there is no tracker, zoom rectangle, cursor or client area to show.
        PlotModel IPlotView.ActualModel => actualModel;
        Model IView.ActualModel => actualModel;
        IController IView.ActualController => null;
        OxyRect IView.ClientArea => OxyRect.Everything;
        void IPlotView.HideTracker() { }
        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }
        void IPlotView.SetClipboardText(string text) { }
        void IView.HideZoomRectangle() { }
        void IView.ShowZoomRectangle(OxyRect rectangle) { }
        void IView.SetCursorType(CursorType cursorType) { }
    }
}
