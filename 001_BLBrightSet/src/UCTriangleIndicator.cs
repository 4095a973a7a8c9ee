/*
 * Clickable gauge that draws its value as a filled right triangle growing across a 300 by 100
 * drawing. Pressing or dragging with the left button maps the pointer's X position in the drawing
 * area to a value from 0 to max. The IndicatorValue setter then redraws, notifies bindings and
 * raises a bubbling Changed event. The setter ignores values outside 0 to max.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BLBrightSet
{
    /// <summary>
    /// UCTriangleIndicator.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class UCTriangleIndicator : UserControl, INotifyPropertyChanged
    {
        #region Variables

        Int32 indicatorValue;
        /// <summary>
        /// Upper bound of the value and the divisor in UpdateView, so a zero max would leave the
        /// drawing ratio undefined. Changing Max neither clamps the current value nor redraws.
        /// </summary>
        int max = 100;
        #endregion

        #region Events

        internal static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent("Changed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UCTriangleIndicator));
        internal event RoutedEventHandler Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Propertys
        public Int32 IndicatorValue
        {
            get
            {
                return indicatorValue;
            }
            set
            {
                // Out-of-range values are dropped without any notification. Setting an in-range
                // value equal to the current one still redraws and raises both events.
                if (0 <= value && value <= max)
                {
                    indicatorValue = value;
                    UpdateView();
                    NotifyPropertyChanged("IndicatorValue");
                    RaiseChangedEvent();
                }
            }
        }

        internal int Max
        {
            get
            {
                return max;
            }

            set
            {
                max = value;
            }
        }
        #endregion

        #region Functions
        private void UpdateView()
        {
            // Rewrites the first three points of plgValue in place, so the polygon must already
            // hold at least three points. For example, a value of 50 with a max of 100 gives the
            // points (0,100), (150,100) and (150,50).
            Point pt = new Point();
            pt.X = 0.0;
            pt.Y = 100.0;
            plgValue.Points[0] = pt;
            pt.X = ((double)IndicatorValue / (double)max) * 300.0;
            pt.Y = 100.0;
            plgValue.Points[1] = pt;
            pt.X = ((double)IndicatorValue / (double)max) * 300.0;
            pt.Y = 100.0 - (((double)IndicatorValue / (double)max) * 100.0);
            plgValue.Points[2] = pt;
        }

        void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                Point GlassSurfacePosition = e.GetPosition(drwArea);
                // The pointer position is truncated to int before it is mapped.
                SetValue((int)GlassSurfacePosition.X);
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point GlassSurfacePosition = e.GetPosition(drwArea);
            SetValue((int)GlassSurfacePosition.X);
        }

        private void SetValue(int coordinate)
        {
            // Positions left of the area give 0, and positions at or beyond its width give max.
            if (coordinate <= 0)
            {
                IndicatorValue = 0;
                return;
            }
            else if (coordinate >= drwArea.ActualWidth)
            {
                IndicatorValue = max;
                return;
            }
            // For example, with a width of 300 and x = 149 the result is 14900 / 300 + 1 = 50.67,
            // truncated to 50. The +1 lifts small positive positions, so x = 1 gives 1.
            IndicatorValue = (int)(((coordinate * max) / drwArea.ActualWidth) + 1);
        }

        void RaiseChangedEvent() {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(UCTriangleIndicator.ChangedEvent);
            this.RaiseEvent(newEventArgs);
        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsEnabled)
            {
                plgFrame.Opacity = 1.0;
                plgValue.Opacity = 1.0;
            }
            else
            {
                // A disabled control shows both polygons at half opacity.
                plgFrame.Opacity = 0.5;
                plgValue.Opacity = 0.5;
            }
        }
        #endregion

        #region Constructors
        public UCTriangleIndicator()
        {
            InitializeComponent();
            // Draws the initial triangle for the value 0, since the setter has not run yet.
            this.UpdateView();
        }
        #endregion
    }
}
