/*
 * A WPF Image that spins while it is visible, using two storyboards from its XAML resources,
 * animClockwise and animCounterClockwise. Visibility changes and IsClockwise changes both go
 * through ManageAnimation. It stops and removes both storyboards when the image is hidden, and
 * begins the storyboard for the current direction when it is shown. No code here reads
 * ImageSource, WidthHeight or RotateDuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AllaRo.UI.Common.Controls 
{
    /// <summary>
    /// Interaction logic for IndeterminateProgressImage.xaml
    /// </summary>
    public partial class IndeterminateProgressImage : Image
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof ( ImageSource ), typeof ( IndeterminateProgressImage ), new UIPropertyMetadata( null ) );

        public static readonly DependencyProperty WidthHeightProperty = DependencyProperty.Register(
           "WidthHeight", typeof ( double ), typeof ( IndeterminateProgressImage ), new UIPropertyMetadata( 0.0 ) );

        public static readonly DependencyProperty RotateDurationProperty = DependencyProperty.Register(
            "RotateDuration", typeof ( Duration ), typeof ( IndeterminateProgressImage ), new UIPropertyMetadata( new Duration( TimeSpan.FromMilliseconds( 1500 ) ) ) );

        /// <summary>
        /// The default of true makes a newly shown image turn clockwise.
        /// </summary>
        public static readonly DependencyProperty IsClockwiseProperty = DependencyProperty.Register(
            "IsClockwise", typeof ( bool ), typeof (IndeterminateProgressImage), new FrameworkPropertyMetadata( true , OnIsClockwiseChanged ) );

        public ImageSource ImageSource
        {
            get { return ( ImageSource ) GetValue( ImageSourceProperty ); }
            set { SetValue( ImageSourceProperty , value ); }
        }

        public double WidthHeight
        {
            get { return (double) GetValue( WidthHeightProperty ); }
            set { SetValue( WidthHeightProperty , value ); }
        }

        public Duration RotateDuration
        {
            get { return (Duration)GetValue( RotateDurationProperty ); }
            set { SetValue( RotateDurationProperty , value ); }
        }

        public bool IsClockwise
        {
            get { return (bool)GetValue( IsClockwiseProperty ); }
            set { SetValue( IsClockwiseProperty , value ); }
        }

        /// <summary>
        /// The metadata needs this static callback; it forwards to the instance overload and
        /// ignores senders of other types.
        /// </summary>
        private static void OnIsClockwiseChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            var control = sender as IndeterminateProgressImage;

            if ( control != null )
            {
                control.OnIsClockwiseChanged(
                    (bool)e.NewValue,
                    (bool)e.OldValue );
            }
        }

        /// <summary>
        /// The old value is unused. When visible, a direction change begins the other storyboard at
        /// once; when hidden, both are only cleared again, and the new direction applies when the
        /// image is next shown.
        /// </summary>
        private void OnIsClockwiseChanged( bool newValue, bool oldValue )
        {
            ManageAnimation( IsVisible , newValue );
        }

        #region Constructors

        public IndeterminateProgressImage() {
            InitializeComponent();
        }

        #endregion

        private void RotatedImg_IsVisibleChanged( object sender , DependencyPropertyChangedEventArgs e )
        {
            var newValue = e.NewValue as bool?;
            // NewValue is the boxed new IsVisible value; anything that is not a bool counts as
            // hidden.
            ManageAnimation( newValue.GetValueOrDefault() && newValue.HasValue , IsClockwise );
        }

        /// <summary>
        /// Both resource keys must exist, because a missing one makes the as-cast yield null.
        /// </summary>
        private void ManageAnimation( bool isVisible , bool isClockwise )
        {
            // Stop halts each clock, and Remove drops the animated values so the image returns to
            // its base state. Both storyboards are cleared because either may be running.
            if (!isVisible)
            { 
                ( Resources[ "animClockwise" ] as Storyboard ).Stop( this );
                ( Resources[ "animCounterClockwise" ] as Storyboard ).Stop( this );
                ( Resources[ "animClockwise" ] as Storyboard ).Remove( this );
                ( Resources[ "animCounterClockwise" ] as Storyboard ).Remove( this );
                // When visible, the storyboard is begun with this as its owner and isControllable
                // set to true; the Stop(this) and Remove(this) calls above need that.
                return;
            }

            ( Resources[ isClockwise ? "animClockwise" : "animCounterClockwise" ] as Storyboard ).Begin( this , HandoffBehavior.SnapshotAndReplace , true );
        }
    }
}
