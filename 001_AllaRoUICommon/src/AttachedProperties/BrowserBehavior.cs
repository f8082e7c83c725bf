using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace AllaRo.UI.Common.AttachedProperties {
    public class BrowserBehavior {
        #region HTML

        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof (string), typeof (BrowserBehavior),
                new FrameworkPropertyMetadata(OnHtmlChanged));

        [ AttachedPropertyBrowsableForType(typeof (WebBrowser)) ]
        public static string GetHtml(WebBrowser d) {
            return (string) d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value) {
            d.SetValue(HtmlProperty, value);
        }

        static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) {
            WebBrowser webBrowser = dependencyObject as WebBrowser;
            if (webBrowser != null) {
                webBrowser.Navigate((e.NewValue as string) ?? "");
                webBrowser.Navigated += delegate(object sender, NavigationEventArgs args) {
                    //Hide horizontal scrollbar
                    webBrowser.InvokeScript("execScript", new object[] { "document.body.style.overflowX ='hidden'", "JavaScript" });
                    //Disables RMB
                    string script = @"try {
    if (document.addEventListener) {
        document.addEventListener('contextmenu', function() { window.event.returnValue = false; }, false);
    } else if (document.attachEvent) {
    document.attachEvent('oncontextmenu', function() { window.event.returnValue = false; });
    }
} catch (e) {}";
                    webBrowser.InvokeScript("execScript", new object[] {script, "JavaScript"});
                };
            }
        }

        #endregion

        #region HTML Body

        public static readonly DependencyProperty HtmlBodyProperty =
            DependencyProperty.RegisterAttached("HtmlBody", typeof (string), typeof (BrowserBehavior),
                new FrameworkPropertyMetadata(OnHtmlBodyChanged));

        [ AttachedPropertyBrowsableForType(typeof (WebBrowser)) ]
        public static string GetHtmlBody(WebBrowser d) {
            return (string) d.GetValue(HtmlBodyProperty);
        }

        public static void SetHtmlBody(WebBrowser d, string value) {
            d.SetValue(HtmlBodyProperty, value);
        }

        static void OnHtmlBodyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) {
            WebBrowser webBrowser = dependencyObject as WebBrowser;
            if (webBrowser != null) {
                webBrowser.NavigateToString((e.NewValue as string) ?? "");
                webBrowser.Navigated += delegate(object sender, NavigationEventArgs args) {
                    //Hide horizontal scrollbar
                    webBrowser.InvokeScript("execScript", new object[] { "document.body.style.overflowX ='hidden'", "JavaScript" });
                    //Disables RMB
                    string script = @"try {
    if (document.addEventListener) {
        document.addEventListener('contextmenu', function() { window.event.returnValue = false; }, false);
    } else if (document.attachEvent) {
    document.attachEvent('oncontextmenu', function() { window.event.returnValue = false; });
    }
} catch (e) {}";
                    webBrowser.InvokeScript("execScript", new object[] {script, "JavaScript"});
                };
            }
        }

        #endregion
    }
}
