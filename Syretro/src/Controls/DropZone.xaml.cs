/*
 * Animates a drop-target control through its states and reports user actions to its host through
 * events. The states are the idle drop target with hover effects, an icon view with password
 * fields (plain or crypted), a thin slider strip, and a return from the slider to the password
 * fields. Mouse enter and leave cross-fade DefaultGrid and HoverGrid and make RootZone bounce, but
 * only while _shouldOperateMouseEvents is true. TransformToIconView turns that flag off and
 * records the crypted choice in _passboxIsCrypted, and TransformToInitialView reads that choice to
 * pick the matching reverse animation. Most later steps start in Begin completion callbacks, so
 * they wait for the animation before them to finish.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Syretro.Common.Animations;
using Syretro.Common.Helpers;
using Syretro.Controls.Buttons;

namespace Syretro.Controls
{
    public partial class DropZone
    {
        /// <summary>
        /// Defaults to null, so Password reads null until ClearFields first sets it to an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(DropZone), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to null like Password; ClearFields sets it to an empty string unless asked to
        /// keep it.
        /// </summary>
        public static readonly DependencyProperty HintProperty = DependencyProperty.Register("Hint", typeof(string), typeof(DropZone), new PropertyMetadata(null));

        public event EventHandler<EventArgs> OnAddFile;

        protected virtual void RaiseOnOnAddFile()
        {
            // The handler is copied to a local first, so the null check and the call use the same
            // delegate even if a subscriber detaches in between. The other Raise methods repeat
            // this pattern.
            var handler = OnAddFile;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> OnAddFolder;

        protected virtual void RaiseOnOnAddFolder()
        {
            var handler = OnAddFolder;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs<List<string>>> OnFilesDrop;

        protected virtual void RaiseOnFilesDrop(EventArgs<List<string>> e)
        {
            var handler = OnFilesDrop;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<EventArgs> FadeOutStarted;

        protected virtual void RaiseFadeOutStarted()
        {
            var handler = FadeOutStarted;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> TransitionToSliderCompleted;

        protected virtual void RaiseTransitionToSliderCompleted()
        {
            var handler = TransitionToSliderCompleted;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> EnterPressed;

        protected virtual void RaiseEnterPressed()
        {
            var handler = EnterPressed;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public string Password
        {
            get
            {
                return (string)GetValue(PasswordProperty);
            }
            set
            {
                SetValue(PasswordProperty, value);
            }
        }

        public string Hint
        {
            get
            {
                return (string)GetValue(HintProperty);
            }
            set
            {
                SetValue(HintProperty, value);
            }
        }

        public DropZone()
        {
            InitializeComponent();
        }

        private void DropZone_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // This is false from TransformToIconView until TransformToInitialView, so hovering
            // cannot bring back the collapsed grids or resize RootZone while the password fields
            // are shown.
            if (!_shouldOperateMouseEvents)
            {
                return;
            }

            (DefaultGrid.CreateAnimationList(this).LinearFadeOut(200)).Begin();
            (HoverGrid.CreateAnimationList(this).LinearFadeIn(200)).Begin();
            // Both fades and the bounce start together, each taking its own duration (200 ms for
            // the fades, 500 ms for the bounce).
            DropEffectEnter();
        }

        private void DropZone_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (!_shouldOperateMouseEvents)
            {
                return;
            }

            (HoverGrid.CreateAnimationList(this).LinearFadeOut(200)).Begin();
            (DefaultGrid.CreateAnimationList(this).LinearFadeIn(200)).Begin();
            DropEffectLeave();
        }

        public void DropEffectEnter()
        {
            // An EaseOut ElasticEase with one oscillation and springiness 4 overshoots the target
            // once and then settles. This gives the drop zone its springy look on hover.
            var elasticEaseLibrary = new System.Windows.Media.Animation.ElasticEase() { Springiness = 4, Oscillations = 1, EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut };

            (RootZone.CreateAnimationList(Parent)
                .EasingMarginSlideTo(500, null, null, null, 130, elasticEaseLibrary)
                .EasingSizeSlideTo(500, height: 140, easingFunction: elasticEaseLibrary)).Begin();
        }

        /// <summary>
        /// Undoes DropEffectEnter: height goes from 140 back to 100 and the margin argument from
        /// 130 back to 150. These are also the idle values that TransformToInitialView eases back
        /// to.
        /// </summary>
        public void DropEffectLeave()
        {
            var elasticEaseLibrary = new System.Windows.Media.Animation.ElasticEase() { Springiness = 4, Oscillations = 1, EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut };

            (RootZone.CreateAnimationList(Parent)
                .EasingMarginSlideTo(500, null, null, null, 150, elasticEaseLibrary)
                .EasingSizeSlideTo(500, height: 100, easingFunction: elasticEaseLibrary)).Begin();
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
            // Raised before any state changes, so listeners hear of the switch before the grids
            // start fading.
            RaiseFadeOutStarted();
            // TransformToInitialView reads this to choose which icon and fields to fade back out.
            _passboxIsCrypted = crypted;
            _shouldOperateMouseEvents = false;

            (HoverGrid.CreateAnimationList(this)
                .LinearFadeOut(150))
                .Begin((sender, args) =>
                {
                    // The grid is collapsed only after its fade ends, so it stops taking part in
                    // layout and hit testing. TransformToInitialView makes it visible again.
                    HoverGrid.Visibility = Visibility.Collapsed;
                });

            (DefaultGrid.CreateAnimationList(this)
                .LinearFadeOut(150))
                .Begin((sender, args) =>
                {
                    DefaultGrid.Visibility = Visibility.Collapsed;
                });

            // Uses springiness 6 instead of the hover's 4, which gives a stiffer bounce for the
            // shrink to icon size.
            var elasticEaseLibrary = new System.Windows.Media.Animation.ElasticEase() { Springiness = 6, Oscillations = 1, EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut };

            // Only one icon grid is made visible; the other keeps whatever visibility it already
            // had.
            if (crypted)
            {
                CryptedIconGrid.Visibility = Visibility.Visible;
            }
            else
            {
                PlainIconGrid.Visibility = Visibility.Visible;
            }

            (RootZone.CreateAnimationList(Parent)
                .EasingMarginSlideTo(500, null, null, null, 64, elasticEaseLibrary)
                .EasingSizeSlideTo(700, height: crypted ? 33 : 66, easingFunction: elasticEaseLibrary, fillBehavior: System.Windows.Media.Animation.FillBehavior.Stop))
                .Begin((sender, args) =>
                    {
                        // The size animation was started with FillBehavior.Stop, so its animated
                        // height is released when it ends. The crypted branch then sets height 100
                        // right away with a 1 ms slide and a transparent background; the plain
                        // branch leaves the height as is.
                        if (crypted)
                        {
                            (RootZone.CreateAnimationList(Parent)
                                .LinearSizeSlideTo(1, height: 100)).Begin();

                            RootZone.Background = System.Windows.Media.Brushes.Transparent;
                            CryptedIconGrid.Opacity = 1;

                            (CaptionText.CreateAnimationList(this).LinearFadeTo(10, 0.65)).Begin();
                            (DecryptPassBox.CreateAnimationList(this).LinearFadeIn(10)).Begin();
                        }
                        else
                        {
                            (PlainIconGrid.CreateAnimationList(this).LinearFadeIn(10)).Begin();
                            (PassBox.CreateAnimationList(this).LinearFadeIn(10)).Begin();
                            (HintBox.CreateAnimationList(this).LinearFadeIn(10)).Begin();
                            (SeparatorLine.CreateAnimationList(this).LinearFadeTo(100, 0.2)).Begin();
                        }
                    });
        }

        /// <summary>
        /// Turns hover handling back on at once. HoverGrid is made visible but not faded in, so it
        /// shows again only on the next mouse enter.
        /// </summary>
        public void TransformToInitialView()
        {
            _shouldOperateMouseEvents = true;
            (HoverGrid).Visibility = Visibility.Visible;
            (DefaultGrid).Visibility = Visibility.Visible;

            if (_passboxIsCrypted)
            {
                (CaptionText.CreateAnimationList(this)
                    .LinearFadeOut(50)).Begin();

                (DecryptPassBox.CreateAnimationList(this)
                    .LinearFadeOut(50))
                    .Begin((sender, args) =>
                    {
                        // Both reverse paths pass crypted: false, so the hint is cleared together
                        // with the password.
                        ClearFields(crypted: false);

                        // Restores the background that the crypted icon view replaced with
                        // Transparent.
                        RootZone.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#f38f58");
                        CryptedIconGrid.Opacity = 0;
                        // Opacity is reset to 0 as well, so the next crypted icon view starts
                        // hidden until it sets opacity to 1 again.
                        CryptedIconGrid.Visibility = Visibility.Collapsed;

                        (RootZone.CreateAnimationList(Parent)
                            .LinearSizeSlideTo(1, height: 33)).Begin((ss, ee) =>
                            {
                                (RootZone.CreateAnimationList(Parent)
                                    .EasingMarginSlideTo(300, null, null, null, 150, _enterAnimationEase)
                                    .EasingSizeSlideTo(300, height: 100, easingFunction: _enterAnimationEase)).Begin();

                                (DefaultGrid.CreateAnimationList(this)
                                    .LinearFadeIn(150)).Begin();
                            });
                    });
            }
            else
            {
                (PlainIconGrid.CreateAnimationList(this)
                    .LinearFadeOut(50))
                    .Begin((sender, args) =>
                    {
                        // The plain path only needs to hide its icon grid, because it never
                        // changed the background or the height override.
                        PlainIconGrid.Visibility = Visibility.Collapsed;
                        ClearFields(crypted: false);

                        (RootZone.CreateAnimationList(Parent)
                            .EasingMarginSlideTo(300, null, null, null, 150, _enterAnimationEase)
                            .EasingSizeSlideTo(300, height: 100, easingFunction: _enterAnimationEase)).Begin();

                        (DefaultGrid.CreateAnimationList(this)
                            .LinearFadeIn(150)).Begin();
                    });
            }
        }

        /// <summary>
        /// Fades out every field element, including ones that are not shown, since fading an
        /// already hidden element has no visible effect. Only the PassBox fade has a callback, and
        /// it takes 100 ms like the longest of the other fades. The shrink to a 26-unit strip
        /// therefore starts once they are done, and TransitionToSliderCompleted fires only after
        /// that shrink ends.
        /// </summary>
        public void TransformToSlider()
        {
            (SeparatorLine.CreateAnimationList(this)
                .LinearFadeOut(30)).Begin();

            (HintBox.CreateAnimationList(this)
                .LinearFadeOut(100)).Begin();

            (DecryptPassBox.CreateAnimationList(this)
                .LinearFadeOut(100)).Begin();

            (CaptionText.CreateAnimationList(this)
                .LinearFadeOut(100)).Begin();

            (PassBox.CreateAnimationList(this)
                .LinearFadeOut(100)).Begin((sender, args) =>
                {
                    (RootZone.CreateAnimationList(Parent)
                        .EasingSizeSlideTo(200, height: 26, easingFunction: _enterAnimationEase)).Begin((o, eventArgs) =>
                        {
                            RaiseTransitionToSliderCompleted();
                        });
                });
        }

        /// <summary>
        /// Grows RootZone back from the slider strip to the end size TransformToIconView reaches:
        /// 33 then 100 for crypted, 66 for plain. It then shows the same fields at the same
        /// opacities.
        /// </summary>
        public void TransformFromSliderToPassbox(bool crypted)
        {
            if (crypted)
            {
                (RootZone.CreateAnimationList(Parent)
                    .EasingSizeSlideTo(200, height: 33, easingFunction: _enterAnimationEase)).Begin((o, e) =>
                    {
                        (RootZone.CreateAnimationList(Parent)
                            .LinearSizeSlideTo(1, height: 100)).Begin();

                        // The crypted view again uses a transparent background with height 100, as
                        // TransformToIconView leaves it.
                        RootZone.Background = System.Windows.Media.Brushes.Transparent;
                        (DecryptPassBox.CreateAnimationList(this).LinearFadeIn(100)).Begin();
                        (CaptionText.CreateAnimationList(this)
                            .LinearFadeTo(100, 0.65)).Begin();
                    });
            }
            else
            {
                (RootZone.CreateAnimationList(Parent)
                    .EasingSizeSlideTo(200, height: 66, easingFunction: _enterAnimationEase)).Begin((o, e) =>
                    {
                        (SeparatorLine.CreateAnimationList(this)
                            .LinearFadeTo(30, 0.2)).Begin();

                        (HintBox.CreateAnimationList(this)
                            .LinearFadeIn(100)).Begin();

                        (PassBox.CreateAnimationList(this)
                            .LinearFadeIn(100)).Begin();
                    });
            }
        }

        /// <summary>
        /// Reports any command bound to this handler as unavailable. It marks the query handled so
        /// no outer binding can enable the command.
        /// </summary>
        private void CommandBinding_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }

        /// <summary>
        /// When crypted is true, only the password is cleared and the hint is kept.
        /// </summary>
        public void ClearFields(bool crypted)
        {
            Password = string.Empty;

            if (!crypted)
            {
                Hint = string.Empty;
            }

            (RevealPassButton).IsChecked = false;

            // Each box re-reads its RealText from its binding source, so the boxes show the
            // cleared values right away.
            HintBox.GetBindingExpression(WatermarkTextBox.RealTextProperty).UpdateTarget();
            PassBox.GetBindingExpression(WatermarkTextBox.RealTextProperty).UpdateTarget();
            DecryptPassBox.GetBindingExpression(WatermarkTextBox.RealTextProperty).UpdateTarget();
        }

        public void SetPasswordError(bool hasError)
        {
            // Sets the error flag only on the decrypt box; the plain password box is not affected.
            DecryptPassBox.IncorrectPassword = hasError;
        }

        public void FocusPass()
        {
        }

        /// <summary>
        /// Enter in the decrypt box or the hint box raises EnterPressed, so the host can treat it
        /// as submitting the entry.
        /// </summary>
        private void PassTextBoxDecrypt_OnEnterPressed(object sender, EventArgs e)
        {
            RaiseEnterPressed();
        }

        private void PassTextBox_OnEnterPressed(object sender, EventArgs e)
        {
            PassBox.Focus();
        }

        private void HintTextBox_OnEnterPressed(object sender, EventArgs e)
        {
            RaiseEnterPressed();
        }
    }

    public partial class DropZone
    {
        /// <summary>
        /// CircleEase has no overshoot, unlike the ElasticEase used for hover and the icon view. It
        /// is used for the return to idle and for the slider transitions.
        /// </summary>
        private readonly System.Windows.Media.Animation.IEasingFunction _enterAnimationEase = new System.Windows.Media.Animation.CircleEase();
        /// <summary>
        /// Set only by TransformToIconView; it stays false until that method runs.
        /// </summary>
        private bool _passboxIsCrypted;
        /// <summary>
        /// Starts as true, so hover effects work as soon as the control loads.
        /// </summary>
        private bool _shouldOperateMouseEvents = true;
    }
}
