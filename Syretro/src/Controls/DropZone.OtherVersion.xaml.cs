/*
 * A WPF drop target that animates its Root element between several layouts and reports user
 * actions through events. Hovering crossfades DropArea and DropEffect and springs Root to a larger
 * size, unless a transition has turned hover off. TransformToIconView leaves the resting view for
 * either a password prompt (crypted) or FileZone, and records which one in _isCrypted.
 * TransformToInitialView later reads that flag to undo the right branch. TransformToSlider and
 * TransformFromSliderToPassbox move between the field view and a wide, short slider layout.
 * Password and Hint are dependency properties that ClearFields resets, then it pushes the new
 * values into the text boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Syretro.Common.Animations;
using Syretro.Common.Helpers;
using EventArgs = System.EventArgs;

namespace Syretro.Controls
{
    public partial class DropZone : UserControl
    {
        /// <summary>
        /// One easing instance, reused by every return-to-rest and slider animation instead of
        /// building a new ease each time.
        /// </summary>
        readonly IEasingFunction _circleEase = new CircleEase();

        /// <summary>
        /// While true, the mouse enter and leave handlers do nothing, so hovering cannot resize
        /// Root during the icon or slider views. TransformToIconView sets it and
        /// TransformToInitialView clears it.
        /// </summary>
        bool _dropEffectDisabled = false;

        /// <summary>
        /// Records the branch TransformToIconView chose, so TransformToInitialView fades out the
        /// matching elements and knows whether ClearFields should keep Hint.
        /// </summary>
        bool _isCrypted;

        /// <summary>
        /// Defaults to null until first set; ClearFields sets it to an empty string rather than
        /// back to null.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof (string), typeof (DropZone), new PropertyMetadata(default(string)));

        public event EventHandler<EventArgs> OnAddFile;

        protected virtual void RaiseOnOnAddFile()
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null dereference. The other Raise methods use the
            // same pattern.
            var handler = OnAddFile;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> OnAddFolder;

        protected virtual void RaiseOnOnAddFolder()
        {
            var handler = OnAddFolder;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs<List<string>>> OnFilesDrop;

        protected virtual void RaiseOnFilesDrop(EventArgs<List<string>> e)
        {
            var handler = OnFilesDrop;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raised at the very start of TransformToIconView, before any state changes or animations
        /// begin.
        /// </summary>
        public event EventHandler<EventArgs> FadeOutStarted;

        protected virtual void RaiseFadeOutStarted()
        {
            var handler = FadeOutStarted;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised only after Root has finished resizing to the slider layout in TransformToSlider.
        /// </summary>
        public event EventHandler<EventArgs> TransitionToSliderCompleted;

        protected virtual void RaiseTransitionToSliderCompleted()
        {
            var handler = TransitionToSliderCompleted;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by Enter in PassTextBoxDecrypt or HintTextBox; Enter in PassTextBox only moves
        /// focus onward.
        /// </summary>
        public event EventHandler<EventArgs> EnterPressed;

        protected virtual void RaiseEnterPressed()
        {
            var handler = EnterPressed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public string Password
        {
            get { return (string) GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public static readonly DependencyProperty HintProperty = DependencyProperty.Register(
            "Hint", typeof (string), typeof (DropZone), new PropertyMetadata(default(string)));

        public string Hint
        {
            get { return (string) GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }

        /// <summary>
        /// The hover flag is reset before InitializeComponent, so the hover effect starts out
        /// enabled.
        /// </summary>
        public DropZone()
        {
            _dropEffectDisabled = false;
            InitializeComponent();
        }

        /// <summary>
        /// DropArea and DropEffect are swapped with zero-length fades, and then DropEffectEnter
        /// resizes Root; the leave handler runs the same steps in reverse.
        /// </summary>
        private void DropZone_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (_dropEffectDisabled) return;

            DropArea.CreateAnimationList(this)
                .LinearFadeOut(0, FillBehavior.Stop).Begin();

            DropEffect.CreateAnimationList(this)
                .LinearFadeIn(0, FillBehavior.Stop).Begin();

            DropEffectEnter();
        }

        private void DropZone_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (_dropEffectDisabled) return;

            DropEffect.CreateAnimationList(this)
                .LinearFadeOut(0, FillBehavior.Stop).Begin();

            DropArea.CreateAnimationList(this)
                .LinearFadeIn(0, FillBehavior.Stop).Begin();

            DropEffectLeave();
        }

        public void DropEffectEnter()
        {
            // EaseIn on an elastic ease puts the oscillations at the start of the motion, so Root
            // wobbles before settling on the target values.
            var ease = new ElasticEase()
            {
                Springiness = 4.94,
                Oscillations = 3,
                EasingMode = EasingMode.EaseIn,
            };

            // The animations are pinned to Parent rather than to this control. With
            // FillBehavior.Stop, each property returns to its base value once its animation ends.
            Root.CreateAnimationList(Parent)
                .EasingMarginSlideTo(0, default(double?), default(double?), default(double?), 170.0,
                    ease, FillBehavior.Stop)
                .EasingSizeSlideTo(0, 215.0, 170.0,
                    ease, FillBehavior.Stop)
                .Begin();
        }

        /// <summary>
        /// Uses the same target numbers (215, and 200 by 215) that TransformToInitialView animates
        /// to, so leaving hover and returning to rest end in the same layout.
        /// </summary>
        public void DropEffectLeave()
        {
            var ease = new ElasticEase()
            {
                Springiness = 4.94,
                Oscillations = 3,
                EasingMode = EasingMode.EaseIn,
            };

            Root.CreateAnimationList(Parent)
                .EasingMarginSlideTo(0, default(double?), default(double?), default(double?), 215.0,
                    ease, FillBehavior.Stop)
                .EasingSizeSlideTo(0, 200.0, 215.0,
                    ease, FillBehavior.Stop)
                .Begin();
        }

        private void AddFileBorder_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseOnOnAddFile();
        }

        private void AddFolderBorder_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseOnOnAddFolder();
        }

        public void TransformToIconView(bool crypted)
        {
            // Subscribers are told before _dropEffectDisabled is set and before any fades begin.
            RaiseFadeOutStarted();

            _isCrypted = crypted;
            _dropEffectDisabled = true;

            // SnapshotAndReplace replaces any hover fade still running on the element instead of
            // composing with it. Hiding the element on completion also takes it out of hit
            // testing.
            DropEffect.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop)
                .Begin((oo, args) => { DropEffect.Visibility = Visibility.Hidden; });

            DropArea.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop)
                .Begin((oo, args) => { DropArea.Visibility = Visibility.Hidden; });

            var ease = new ElasticEase()
            {
                Springiness = 4.54,
                Oscillations = 2,
                EasingMode = EasingMode.EaseIn,
            };

            // The target panel is made visible before Root grows, so it is already in the layout
            // while the resize runs.
            if (crypted)
                InputPassBox.Visibility = Visibility.Visible;
            else
                FileZone.Visibility = Visibility.Visible;

            // Root grows to 230 by 200 for the password prompt or 230 by 350 for FileZone; the
            // inner elements appear only in the completion callback.
            Root.CreateAnimationList(Parent)
                    .EasingMarginSlideTo(0, default(double?), default(double?), default(double?), 
                                        125.0,
                                        ease, FillBehavior.Stop)
                    .EasingSizeSlideTo(0, 230.0, crypted ? 200.0 : 350.0,
                                        ease, FillBehavior.Stop)
                    .Begin(delegate
                    {
                        if (crypted)
                        {
                            // In the crypted branch, Root gets a second linear slide to the same
                            // 230 by 200 values and a transparent background, so InputPassBox
                            // shows without the coloured panel behind it.
                            Root.CreateAnimationList(Parent)
                                .LinearSizeSlideTo(0, 230, 200, FillBehavior.Stop)
                                .Begin();
                            Root.Background = Brushes.Transparent;
                            InputPassBox.Opacity = 1.0;

                            // HoldEnd keeps FileName at 0.5 opacity after the fade, whereas the
                            // FillBehavior.Stop fades fall back to the element's base opacity.
                            FileName.CreateAnimationList(this)
                                .LinearFadeTo(Icons.AnimationTime, 0.5, FillBehavior.HoldEnd)
                                .Begin();
                            HintTextBox.CreateAnimationList(this)
                                .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                                .Begin();
                            // Returning here keeps the FileZone fades below from running for an
                            // encrypted item.
                            return;
                        }

                        FileZone.CreateAnimationList(this)
                            .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                            .Begin();
                        PassTextBoxDecrypt.CreateAnimationList(this)
                            .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                            .Begin();
                        PassTextBox.CreateAnimationList(this)
                            .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                            .Begin();
                        // PasswordLine is held at half opacity, matching FileName in the crypted
                        // branch.
                        PasswordLine.CreateAnimationList(this)
                            .LinearFadeTo(Icons.AnimationTime, 0.5, FillBehavior.HoldEnd)
                            .Begin();
                    });
        }

        public void TransformToInitialView()
        {
            // Hover is turned back on immediately, and the two elements hidden by
            // TransformToIconView become visible again before they fade in.
            _dropEffectDisabled = false;

            DropArea.Visibility = Visibility.Visible;
            DropEffect.Visibility = Visibility.Visible;

            if (_isCrypted)
            {
                FileName.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                    .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop)
                    .Begin();

                // Only the hint fade-out drives the next steps; FileName fades over the same
                // Icons.AnimationTime in parallel.
                PinnedToElementTimelineList hintOpacityOut = HintTextBox.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                    .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop);

                hintOpacityOut.Begin((oo, args) =>
                {
                    // Passing true keeps Hint and clears only the password-related state. The
                    // opaque background that TransformToIconView removed is then restored.
                    ClearFields(true);
                    Root.Background = (Brush)new BrushConverter().ConvertFromString("#2DA7FF");
                    InputPassBox.Opacity = 0.0;
                    InputPassBox.Visibility = Visibility.Hidden;

                    // Root first slides linearly to 200 by 215, and only after that is the
                    // circle-eased margin and size animation to the resting values started.
                    Root.CreateAnimationList(Parent)
                        .LinearSizeSlideTo(0, 200, 215, FillBehavior.Stop)
                        .Begin((ss, ee) =>
                        {
                            Root.CreateAnimationList(Parent)
                                .EasingMarginSlideTo(0, default(double?), default(double?), default(double?), 215.0,
                                    _circleEase, FillBehavior.Stop)
                                .EasingSizeSlideTo(0, 200.0, 215.0, _circleEase, FillBehavior.Stop)
                                .Begin();

                            DropArea.CreateAnimationList(this)
                                .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                                .Begin();
                        });
                });

            }
            else
            {
                // The non-crypted path waits for FileZone to fade out, hides it, and then clears
                // both Password and Hint.
                PinnedToElementTimelineList inputOpacityOut = FileZone.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                    .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop);

                inputOpacityOut.Begin((oo, args) =>
                                                                    {
                                                                        FileZone.Visibility = Visibility.Hidden;
                                                                        ClearFields(false);

                                                                        Root.CreateAnimationList(Parent)
                                                                            .EasingMarginSlideTo(0, default(double?), default(double?), default(double?), 215.0,
                                                                                _circleEase, FillBehavior.Stop)
                                                                            .EasingSizeSlideTo(0, 200.0, 215.0, _circleEase, FillBehavior.Stop)
                                                                            .Begin();

                                                                        DropArea.CreateAnimationList(this)
                                                                            .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                                                                            .Begin();
                                                                    });
            }
        }

        public void TransformToSlider()
        {
            // All five fades share Icons.AnimationTime and SnapshotAndReplace, so they run
            // together; only the last fade's completion starts the resize.
            PasswordLine.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop)
                .Begin();
            PassTextBox.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop)
                .Begin();
            HintTextBox.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop)
                .Begin();
            FileName.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop)
                .Begin();
            PassTextBoxDecrypt.CreateAnimationList(this, null, false, HandoffBehavior.SnapshotAndReplace)
                .LinearFadeOut(Icons.AnimationTime, FillBehavior.Stop)
                .Begin((oo, args) =>
                {
                    // Root changes to 500 by 150, and the completion event is raised only after
                    // this resize ends.
                    Root.CreateAnimationList(Parent)
                        .EasingSizeSlideTo(0, 500.0, 150.0, _circleEase, FillBehavior.Stop)
                        .Begin(delegate
                        {
                            RaiseTransitionToSliderCompleted();
                        });
                });
        }

        /// <summary>
        /// The mode comes from the crypted argument, not from _isCrypted. Each branch grows Root
        /// first and then fades the fields back in.
        /// </summary>
        public void TransformFromSliderToPassbox(bool crypted)
        {
            if (crypted)
            {
                // The crypted branch eases to 230 by 255 and then slides linearly to 230 by 200,
                // the same final size TransformToIconView uses for the password prompt.
                Root.CreateAnimationList(Parent)
                    .EasingSizeSlideTo(0, 230.0, 255, _circleEase, FillBehavior.Stop)
                    .Begin(delegate
                    {
                        Root.CreateAnimationList(Parent)
                            .LinearSizeSlideTo(0, 230, 200, FillBehavior.Stop)
                            .Begin();
                        Root.Background = Brushes.Transparent;

                        HintTextBox.CreateAnimationList(this)
                            .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                            .Begin();
                        FileName.CreateAnimationList(this)
                            .LinearFadeTo(Icons.AnimationTime, 0.5, FillBehavior.HoldEnd)
                            .Begin();
                    });
            }
            else
            {
                // The non-crypted branch targets 230 by 365, compared with 230 by 350 when
                // entering from the resting view.
                Root.CreateAnimationList(Parent)
                    .EasingSizeSlideTo(0, 230.0, 365, _circleEase, FillBehavior.Stop)
                    .Begin(delegate
                    {
                        PasswordLine.CreateAnimationList(this)
                            .LinearFadeTo(Icons.AnimationTime, 0.5, FillBehavior.HoldEnd)
                            .Begin();
                        PassTextBox.CreateAnimationList(this)
                            .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                            .Begin();
                        PassTextBoxDecrypt.CreateAnimationList(this)
                            .LinearFadeIn(Icons.AnimationTime, FillBehavior.Stop)
                            .Begin();
                    });
            }
        }

        private void CommandBinding_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command can always run. Marking the event handled stops the CanExecute query
            // from routing further up the tree.
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Clears Password in all cases, and clears Hint only when crypted is false.
        /// ShowPasswordButtonDecrypt is unchecked so the password box returns to its unrevealed
        /// state.
        /// </summary>
        public void ClearFields(bool crypted)
        {
            Password = string.Empty;

            if (!crypted)
                Hint = string.Empty;

            ShowPasswordButtonDecrypt.IsChecked = false;

            // UpdateTarget pulls the just-reset source values into each box's RealText. This needs
            // a binding on RealTextProperty for all three boxes, because GetBindingExpression
            // returns null when there is none.
            PassTextBox.GetBindingExpression(WatermarkTextBox.RealTextProperty).UpdateTarget();
            PassTextBoxDecrypt.GetBindingExpression(WatermarkTextBox.RealTextProperty).UpdateTarget();
            HintTextBox.GetBindingExpression(WatermarkTextBox.RealTextProperty).UpdateTarget();
        }

        public void SetPasswordError(bool hasError)
        {
            // Only sets a flag on HintTextBox; how the error is displayed is decided by that box.
            HintTextBox.IncorrectPassword = hasError;
        }

        public void FocusPass()
        {
        }

        private void PassTextBoxDecrypt_OnEnterPressed(object sender, EventArgs e)
        {
            RaiseEnterPressed();
        }

        /// <summary>
        /// Enter in the first password box moves focus to PassTextBoxDecrypt, where Enter raises
        /// EnterPressed.
        /// </summary>
        private void PassTextBox_OnEnterPressed(object sender, EventArgs e)
        {
            PassTextBoxDecrypt.Focus();
        }

        private void HintTextBox_OnEnterPressed(object sender, EventArgs e)
        {
            RaiseEnterPressed();
        }
    }
}
