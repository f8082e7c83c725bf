/*
 * Defines a WPF pixel-shader effect that blurs its input along an angle. The static constructor
 * registers the input sampler and two shader constants. It also loads one PixelShader from
 * Shaders/Blur.ps, which every instance shares. Each instance then pushes its property values into
 * the shader registers, with Angle in constant register 0 and BlurAmount in register 1.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Syretro.Shader
{
    public class DirectionalBlurEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty;
        public static readonly DependencyProperty AngleProperty;
        public static readonly DependencyProperty BlurAmountProperty;

        private static PixelShader pixelShader;

        static DirectionalBlurEffect()
        {
            InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(DirectionalBlurEffect), 0);
            AngleProperty= DependencyProperty.Register("Angle", typeof(double), typeof(DirectionalBlurEffect),
                                                     new UIPropertyMetadata(((0.0)), PixelShaderConstantCallback(0)));
            BlurAmountProperty = DependencyProperty.Register("BlurAmount", typeof(double), typeof(DirectionalBlurEffect),
                                                     new UIPropertyMetadata(((5.0)), PixelShaderConstantCallback(1)));
            pixelShader = new PixelShader() { UriSource = new Uri("Shaders/Blur.ps", UriKind.Relative) };
            // Auto lets WPF run the shader in hardware where it can and fall back to software
            // otherwise.
            pixelShader.ShaderRenderMode = ShaderRenderMode.Auto;
        }


        public DirectionalBlurEffect()
        {
            PixelShader = pixelShader;
            // These calls push the current values into the shader so it has them before any
            // property is set. At first those values are the defaults, 0 for Angle and 5 for
            // BlurAmount.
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
            set
            {
                //wrap the angle around to make blend animations work
                var conditionedVal = (value % 360.0 + 360.0) % 360.0;
                SetValue(AngleProperty, conditionedVal);
            }
        }

        public double BlurAmount
        {
            get { return (double)GetValue(BlurAmountProperty); }
            set { SetValue(BlurAmountProperty, value); }
            
        }
    }


}
