/*
 * Attached properties that load a WPF WebBrowser either from an address (Html) or from a markup
 * string (HtmlBody), then run script after navigation to hide the horizontal scrollbar and block
 * the context menu. Both change callbacks use the same order: start loading, detach the previously
 * stored Navigated handler, build a new handler bound to that browser, store it in the private
 * NavigatedHandler slot, then attach it. Because both properties share that one slot, switching
 * between them replaces the handler instead of adding a second one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace AllaRo.UI.Common.AttachedProperties {
    public class BrowserBehavior {
        // The Navigated handler that the last Html or HtmlBody change added; the next change removes it.
        static readonly DependencyProperty NavigatedHandlerProperty =
            DependencyProperty.RegisterAttached("NavigatedHandler", typeof (NavigatedEventHandler), typeof (BrowserBehavior));

        #region HTML

        /// <summary>
        /// The string set here goes to WebBrowser.Navigate as an address; HtmlBody is the property
        /// that takes a markup string.
        /// </summary>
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

        /// <summary>
        /// A value set on any element that is not a WebBrowser is stored but has no effect.
        /// </summary>
        static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) {
            WebBrowser webBrowser = dependencyObject as WebBrowser;
            if (webBrowser != null) {
                // An address cannot be empty: a cleared value shows a blank page.
                webBrowser.Navigate(string.IsNullOrEmpty(e.NewValue as string) ? "about:blank" : (string) e.NewValue);
                // Removing the stored handler first matters: without it, each change would add
                // another handler, and every navigation would run the scripts once per earlier
                // change.
                webBrowser.Navigated -= (NavigatedEventHandler) webBrowser.GetValue(NavigatedHandlerProperty);
                // The handler captures this browser and stays attached until the next Html or
                // HtmlBody change, so it runs on every later Navigated event, not only the one
                // started here.
                NavigatedEventHandler handler = delegate(object sender, NavigationEventArgs args) {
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
                    // execScript takes the code and its language name. The script registers
                    // through addEventListener or attachEvent, whichever exists, and setting
                    // returnValue to false cancels the menu; the try/catch keeps script errors
                    // inside the page.
                    webBrowser.InvokeScript("execScript", new object[] {script, "JavaScript"});
                };
                // The delegate is stored so the next change can remove exactly this instance.
                webBrowser.SetValue(NavigatedHandlerProperty, handler);
                webBrowser.Navigated += handler;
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
                // NavigateToString refuses an empty text: a cleared value shows a blank page.
                if (string.IsNullOrEmpty(e.NewValue as string))
                    webBrowser.Navigate("about:blank");
                else
                    webBrowser.NavigateToString((string) e.NewValue);
                // The order and script are the same as in OnHtmlChanged, so a change to the script
                // must be made in both places.
                webBrowser.Navigated -= (NavigatedEventHandler) webBrowser.GetValue(NavigatedHandlerProperty);
                NavigatedEventHandler handler = delegate(object sender, NavigationEventArgs args) {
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
                webBrowser.SetValue(NavigatedHandlerProperty, handler);
                webBrowser.Navigated += handler;
            }
        }

        #endregion
    }
}
