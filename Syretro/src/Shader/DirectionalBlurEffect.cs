/*
 * Wraps a compiled pixel shader as a WPF effect. The shader is loaded once and shared by every
 * instance. Input is bound to sampler register 0, Angle to constant register 0 and BlurAmount to
 * constant register 1, so changing either property pushes its new value to the shader.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Syretro.Shader
{
    /// <summary>
    /// Blur that applies a fixed amount of blur in one direction.
    /// </summary>
    public class DirectionalBlurEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(DirectionalBlurEffect), 0);

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(DirectionalBlurEffect),
            new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty BlurAmountProperty =
            DependencyProperty.Register("BlurAmount", typeof(double), typeof(DirectionalBlurEffect),
            new UIPropertyMetadata(0.0, PixelShaderConstantCallback(1)));

        private static PixelShader pixelShader;

        static DirectionalBlurEffect()
        {
            pixelShader = new PixelShader();

            // Loads the compiled shader from the Syretro assembly resources, so this path must
            // match where the build places it.
            pixelShader.UriSource = new Uri("pack://application:,,,/Syretro;component/shared/Shaders/Compiled/DirectionalBlurEffect.ps", UriKind.Absolute);

            // Where only software rendering is available, WPF draws the element without this
            // effect.
            pixelShader.ShaderRenderMode = ShaderRenderMode.HardwareOnly;
        }

        public DirectionalBlurEffect()
        {
            PixelShader = pixelShader;

            // Pushes the default values to the shader registers so that they hold defined values
            // before any property is set.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(AngleProperty);
            UpdateShaderValue(BlurAmountProperty);
        }

        [System.ComponentModel.Browsable(false)]
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            // Wraps any angle into 0..360: -30 becomes (-30 + 360) % 360 = 330, and 725 becomes 5.
            // Only this wrapper wraps the angle; values set through SetValue, bindings or styles
            // reach the shader as given.
            set { SetValue(AngleProperty, (value % 360 + 360) % 360); }
        }

        public double BlurAmount
        {
            get { return (double)GetValue(BlurAmountProperty); }
            set { SetValue(BlurAmountProperty, value); }
        }
    }
}
