// Stands in for the WebView2 control, whose Edge runtime doesn't exist on this machine:
// it paints the page's text and leaves the page itself to the stand-in CoreWebView2.
using System.ComponentModel;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
    }

    public class WebView2 : Control, ISupportInitialize
    {
        internal Uri source;

        public bool AllowExternalDrop { get; set; }

        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public Color DefaultBackgroundColor { get; set; } = Color.White;

        public double ZoomFactor { get; set; } = 1;

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source
        {
            get { return source; }
            set
            {
                if (CoreWebView2 == null)
                {
                    source = value;
                }
                else
                {
                    CoreWebView2.Navigate(value.ToString());
                }
            }
        }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Creates the core at once and ignores the environment, where WebView2 starts its browser
        /// process asynchronously; a source set beforehand is navigated to on a later message-loop
        /// turn.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(this);
                if (source != null)
                {
                    SynchronizationContext.Current.Post(_ => CoreWebView2.Navigate(source.ToString()), null);
                }
            }
            return Task.CompletedTask;
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            return CoreWebView2.ExecuteScriptAsync(javaScript);
        }

        public void Reload()
        {
            CoreWebView2.Reload();
        }

        public void GoBack()
        {
            CoreWebView2.GoBack();
        }

        public void GoForward()
        {
            CoreWebView2.GoForward();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        internal void OnNavigationStarting(CoreWebView2NavigationStartingEventArgs args)
        {
            NavigationStarting?.Invoke(this, args);
        }

        internal void OnNavigationCompleted(CoreWebView2NavigationCompletedEventArgs args)
        {
            Invalidate();
            NavigationCompleted?.Invoke(this, args);
        }

        /// <summary>
        /// Paints only the body text in black, ignoring zoom, instead of rendering the page.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(DefaultBackgroundColor);
            TextRenderer.DrawText(e.Graphics, CoreWebView2?.Text, Font, ClientRectangle, Color.Black, TextFormatFlags.WordBreak);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && CoreWebView2 != null)
            {
                ContextMenuStrip = CoreWebView2.RequestContextMenu();
            }
            base.OnMouseDown(e);
        }
    }
}
