/*
 * Hosts one web page in a borderless WinForms window that draws its own caption strip, and links
 * the page and the window through WebView2 messages. The constructor wires up resize and
 * navigation handlers, sets the source, and starts WebView2 setup, which subscribes HandleMessage
 * once it is ready. Each navigation start trims the context menu and installs window.native. Each
 * completed navigation copies document.title into the caption and fetches the favicon, which a
 * page script stores in localStorage before C# turns it into the window icon. WndProc changes hit
 * testing so the thin border resizes the window and the caption strip drags it.
 */
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace Warp
{
    public partial class Tab : Form
    {
        /// <summary>
        /// Frees the native handle made by Bitmap.GetHicon in SetTabIcon; Icon.FromHandle does not
        /// take ownership of that handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Shape of the JSON messages the page posts. HandleMessage deserializes any message
        /// starting with { or [ into this type and acts only when Method is "tab", taking Args[0]
        /// as the URL.
        /// </summary>
        public class ClientMessage
        {
            [JsonProperty("method")] public string Method { get; set; }

            [JsonProperty("id")] public string Id { get; set; }

            [JsonProperty("args")] public List<string> Args { get; set; }
        }
        readonly string origin;
        public Tab(string url, string title)
        {
            InitializeComponent();
            // With no system frame, OnPaint draws the caption and grip, and WndProc supplies
            // resizing and dragging.
            FormBorderStyle = FormBorderStyle.None;
            DoubleBuffered = true;
    
            SetStyle(ControlStyles.UserPaint, true);
            BackColor = ColorTranslator.FromHtml("#202124");
            Resize += TabResize;
            labelCaption.ForeColor = Color.White;
            labelCaption.BackColor = Color.Black;
            web.NavigationStarting += BeforeWebLoad;
            web.NavigationCompleted += AfterWebLoad;
            web.Source = new UriBuilder(url).Uri;
            origin = web.Source.GetLeftPart(UriPartial.Authority);
            BringToFront();
            // CoreWebView2 stays null until EnsureCoreWebView2Async finishes, so HandleMessage can
            // only be attached after that await.
            InitializeAsync();
        }
        async void InitializeAsync() { await web.EnsureCoreWebView2Async(null);  
            web.CoreWebView2.WebMessageReceived += HandleMessage;

        }
        /// <summary>
        /// Runs at the start of every navigation and uses web.CoreWebView2 directly, so it depends
        /// on the core already existing.
        /// </summary>
        async void BeforeWebLoad(object sender, CoreWebView2NavigationStartingEventArgs args)
        {
            web.CoreWebView2.Settings.UserAgent =
                "Mozilla / 5.0(Linux; Android 14; LM - Q710(FGN)) AppleWebKit / 537.36(KHTML, like Gecko) Chrome / 121.0.6167.178 Mobile Safari/ 537.36";

            // Keeps only the copy, paste, cut and refresh entries in the page's right-click menu.
            web.CoreWebView2.ContextMenuRequested += (menuSender, menuArgs) =>
            {
                
                var menuItems = menuArgs.MenuItems;

               
                // RemoveAt shifts later items down, so i-- checks the same index again. For [back,
                // copy, print], back is removed and i returns to 0, copy stays at 0, and print is
                // then removed at index 1.
                for (int i = 0; i < menuItems.Count; i++)
                {
                    if (menuItems[i].Name != "copy" && menuItems[i].Name != "paste" && menuItems[i].Name != "cut" && menuItems[i].Name != "refresh")
                    {
                        menuItems.RemoveAt(i);
                        i--;
                    }
                }

            };
               
               
            // SerializeObject turns the URL into a quoted JavaScript string literal, so quotes in
            // the URL cannot break the script.
            Eval("console.log(" + JsonConvert.SerializeObject(web.Source.ToString()) + ")");
            addressBox.Hide();
            await web.CoreWebView2.ExecuteScriptAsync(@"window.native = {}");

        }
        /// <summary>
        /// The title is awaited first. SetTabIcon is async void, so the handler returns without
        /// waiting for the icon.
        /// </summary>
        async void AfterWebLoad(object sender, CoreWebView2NavigationCompletedEventArgs args)
        {


            await SetTabTitle();
            SetTabIcon();
        }

        public void Notify(string message)
        {


        }
        private async Task SetTabTitle()
        {
            // ExecuteScriptAsync returns its result as JSON, so a title of Home arrives as
            // "\"Home\"" and the next line unwraps it.
            var result = await web.CoreWebView2.ExecuteScriptAsync("document.title");
            result = JsonConvert.DeserializeObject<string>(result);
            Title(result);
        }
        private async void SetTabIcon()
        {

            // Skips the favicon fetch when the caption shows the app's own page names.
            if (labelCaption.Text == "Evnevel" || labelCaption.Text == "Warp") return;

                // Uses /favicon.ico when the page has no link rel icon. If the fetch fails, the
                // script leaves the "icon" key unchanged but still posts "favicon", because then()
                // runs once getIcon resolves.
                var iconScript = @"
       
            async function getIcon() {

                   let faviconUrl = document.querySelector(""link[rel~='icon']"")?.href;
                   if (!faviconUrl) faviconUrl = '/favicon.ico'; // Default to root favicon.ico
                    try {
                        const response = await fetch(faviconUrl);
                        if (!response.ok) throw new Error('Favicon not found');
                        const blob = await response.blob();
                     
                            const reader = new FileReader();
                            await new Promise(loaded => {
                            reader.onloadend = () => loaded(localStorage.setItem(""icon"",reader.result));
                            reader.onerror = () => loaded(localStorage.setItem(""icon"",null));
                            reader.readAsDataURL(blob);
                            });
                      
                    } catch (error) {
                        return null; // Return a default icon data URL or path
                    }
            }
            getIcon().then(() => chrome.webview.postMessage(""favicon""));

";
            // Completes when the page posts "favicon". TrySetResult ignores repeat messages, and
            // the method waits here until that post arrives.
            var written = new TaskCompletionSource<bool>();
            EventHandler<CoreWebView2WebMessageReceivedEventArgs> iconWritten = (sender, args) =>
            {
                if (args.TryGetWebMessageAsString() == "favicon")
                {
                    written.TrySetResult(true);
                }
            };
            // Subscribed before the script runs, so the "favicon" post cannot arrive before
            // anything is listening.
            web.CoreWebView2.WebMessageReceived += iconWritten;
            await web.ExecuteScriptAsync(iconScript);
            await written.Task;
            web.CoreWebView2.WebMessageReceived -= iconWritten;

            var readIconScript = @"     

            localStorage.getItem(""icon"");

";
        // getItem returns JSON null when the key is absent, and that deserializes to a C# null.
        var icon = JsonConvert.DeserializeObject<string>(await web.ExecuteScriptAsync(readIconScript));
            // Rejects null and also the text "null" (4 characters), which localStorage stores when
            // the reader's onerror handler passes null.
            if(icon != null && icon.Length > 10)
            {
                // A data URL such as data:image/png;base64,AAAA splits at the comma, and index 1
                // is the base64 payload.
                byte[] imageBytes = Convert.FromBase64String(icon.Split(',')[1]);
                using (var ms = new MemoryStream(imageBytes))
                {
                    Image bitmapSrc;
                    try
                    {
                        // If the bytes are not a readable image, this throws ArgumentException and
                        // the tab keeps its previous icon.
                        bitmapSrc = Image.FromStream(ms);
                    }
                    catch (ArgumentException)
                    {
                        return;
                    }
                    Bitmap bitmap = new Bitmap(bitmapSrc);
                    IntPtr Hicon = bitmap.GetHicon();

                    Icon favicon = Icon.FromHandle(Hicon);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        g.DrawIcon(favicon, 0, 0);
                    }
                    // Cloned so the form's icon does not depend on Hicon, which is destroyed
                    // below.
                    Icon = (Icon)favicon.Clone();
                    bitmapSrc.Dispose();
                    bitmapSrc = favicon.ToBitmap();
                    // The previous picture is disposed before being replaced, so each navigation
                    // does not hold on to an old bitmap.
                    faviconPicture.Image?.Dispose();
                    faviconPicture.Image = bitmapSrc;
                    DestroyIcon(Hicon);
                    bitmap.Dispose();
                }
            }
        
        }

        /// <summary>
        /// The checks are separate ifs matched by prefix, so "closeAll" also closes the window, and
        /// a message matching several prefixes runs every matching action.
        /// </summary>
        void HandleMessage(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            // Drops any message whose source authority differs from origin.
            if (new Uri(args.Source).GetLeftPart(UriPartial.Authority) != origin)
            {
                return;
            }
            string message = args.TryGetWebMessageAsString();
            if (message.StartsWith("http"))
            {
                NewTab(message);
            }
            if (message.StartsWith("icon"))
            {
                SetTabIcon();
            }
            if (message.StartsWith("close"))
            {
                Close();
            }
            if (message.StartsWith("minimize"))
            {
                Minimize();
            }
            if (message.StartsWith("fullscreen"))
            {
                Fullscreen();
            }
            if (message.StartsWith("restore"))
            {
                Restore();
            }
            if (message.StartsWith("{") || message.StartsWith("["))
            {
                var clientMessage = JsonConvert.DeserializeObject<ClientMessage>(message);
                // Calls the page's toast function with the method name, quoted by SerializeObject.
                Eval("toast(" + JsonConvert.SerializeObject("Message recived : " + clientMessage.Method) + ")");
                if(clientMessage.Method == "tab")
                {
                    NewTab(clientMessage.Args[0]);
                }


            }
        }

        void NewTab(string URL)
        {

            // The URL serves as the title until that tab's AfterWebLoad reads document.title.
            var tab = new Tab(URL, URL);
            tab.Show();
        }
        void Close(object sender)
        {


            Ding();
       
            Close();
        }

        void Ding()
        {
            System.Media.SystemSounds.Exclamation.Play();
        }
        void Minimize() { WindowState = FormWindowState.Minimized; }

        void Restore()
        {

            Show();
            WindowState = FormWindowState.Maximized;

        }
        /// <summary>
        /// Starts the script without waiting. Callers get no result, and the method returns before
        /// the script runs.
        /// </summary>
        async void Eval(string script)
        {
            await web.CoreWebView2.ExecuteScriptAsync(script);
        }
        /// <summary>
        /// The caption and window text show "Warp" in place of "Evnevel".
        /// </summary>
        void Title(string text)
        {
            if(text == "Evnevel")
            {
                text = "Warp";
            }
            labelCaption.Text = text;
            Text = text;
        }

        /// <summary>
        /// Maximizes the window, then sets its size to the primary screen's working area.
        /// </summary>
        public void Fullscreen()
        {
            WindowState = FormWindowState.Maximized;
            Width = Screen.PrimaryScreen.WorkingArea.Width;
            Height = Screen.PrimaryScreen.WorkingArea.Height;
        }

        /// <summary>
        /// Places the web view below the caption strip and inside the left border. A 800x600 client
        /// area gives location (2,35) and size 796x563.
        /// </summary>
        void TabResize(object sender, EventArgs e)
        {
            Size size = ClientSize;
            size.Height -= border + caption;
            size.Width -= 4;
            web.Location = new Point(border, caption);
            web.Size = size;
        }
        /// <summary>
        /// grip is the side length of the size grip drawn at the bottom right; caption is the
        /// height of the strip; border is the thickness of the resize hit areas.
        /// </summary>
        const int grip = 16;
        const int caption = 35;
        const int border = 2;
        /// <summary>
        /// Only the grip and the black caption bar are painted here; the web view covers the rest.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rc = new Rectangle(ClientSize.Width - grip, ClientSize.Height - grip, grip,  grip); 
            ControlPaint.DrawSizeGrip(e.Graphics, BackColor,rc);
            rc = new Rectangle(0, 0, ClientSize.Width, caption);
            e.Graphics.FillRectangle(Brushes.Black, rc);
        }

        /// <summary>
        /// These client-area rectangles are border pixels thick and are tested by WndProc.
        /// </summary>
        Rectangle TopEdge { get { return new Rectangle(0, 0, ClientSize.Width, border); } }
        Rectangle LeftEdge { get { return new Rectangle(0, 0, border, ClientSize.Height); } }
        Rectangle BottomEdge { get { return new Rectangle(0, ClientSize.Height- border, ClientSize.Width, border); } }
        Rectangle RightEdge { get { return new Rectangle(ClientSize.Width - border, 0,  border, ClientSize.Height); } }
        Rectangle TopLeft { get { return new Rectangle(0, 0, border, border); } }
        Rectangle TopRight { get { return new Rectangle(ClientSize.Width - border, 0, border, border); } }
        Rectangle BottomLeft { get { return new Rectangle(0, ClientSize.Height - border, border, border); } }
        Rectangle BottomRight { get { return new Rectangle(ClientSize.Width - border, ClientSize.Height - border, border, border); } }


        /// <summary>
        /// base.WndProc runs first, and the code below replaces its result. The corners are tested
        /// before the edges because each corner rectangle also lies inside two edges.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            base.WndProc(ref message);
            const int wmNcHitTest = 0x84;
            if (message.Msg == wmNcHitTest)
            {
                Point mouseCoord = PointToClient(Cursor.Position);
                
                // Locate top left corner
                if (TopLeft.Contains(mouseCoord))
                    message.Result = (IntPtr)13;
                // Locate top right corner
                else if (TopRight.Contains(mouseCoord))
                    message.Result = (IntPtr)14;
                // Locate bottom left corner
                else if (BottomLeft.Contains(mouseCoord))
                    message.Result = (IntPtr)16;
                // Locate bottom right corner
                else if (BottomRight.Contains(mouseCoord))
                    message.Result = (IntPtr)17;
                // Locate top edge
                else if (TopEdge.Contains(mouseCoord))
                    message.Result = (IntPtr)12;
                // Locate left edge
                else if (LeftEdge.Contains(mouseCoord))
                    message.Result = (IntPtr)10;
                // Locate right edge
                else if (RightEdge.Contains(mouseCoord))
                    message.Result = (IntPtr)11;
                // Locate bottom edge
                else if (BottomEdge.Contains(mouseCoord))
                    message.Result = (IntPtr)15;

                //  titlebar area is still draggable
                Point point = new Point(unchecked((int)(long)message.LParam));
                // LParam carries screen coordinates with x in the low 16 bits and y in the high 16
                // bits, which the Point(int) constructor splits apart. They are converted to
                // client coordinates here.
                point = PointToClient(point);

               // This overrides the edge results above. y must be greater than border, so y=1
               // still resizes from the top edge while y=10 drags the window.
               if (point.Y < caption && point.Y > border)
                    message.Result = new IntPtr(HTCAPTION);


            }
        }
        private const int HTCAPTION = 0x02;
        /// <summary>
        /// On the app's own page, closing asks the page to run warp.shutdown() instead of closing
        /// the form.
        /// </summary>
        private void LabelExit_Click(object sender, EventArgs e)
        {
            if(labelCaption.Text == "Warp" || labelCaption.Text == "Evnevel")
            {
                Eval("warp.shutdown()");
                return;
            }
            Close();
        }

        private void LabelRestore_Click(object sender, EventArgs e)
        {
            Fullscreen();
        }

        private void labelReload_Click(object sender, EventArgs e)
        {
            web.Reload();
        }

        private void labelBack_Click(object sender, EventArgs e)
        {
            web.GoBack();
        }

        private void labelForward_Click(object sender, EventArgs e)
        {
            web.GoForward();
        }

        private void labelCaption_Click(object sender, EventArgs e)
        {
            // Clicking the caption opens the address box with the current URL selected for
            // editing.
            addressBox.Text = web.Source.ToString();
            addressBox.Show();
            addressBox.Focus();
            addressBox.Select();
        }

        private void addressBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            
            if(e.KeyChar == (char)Keys.Enter)
            {
                var address = addressBox.Text;
                Uri uriResult;
            
 
                var valid = Uri.TryCreate(address, UriKind.Absolute, out uriResult)
                    && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                
                if (!valid)
                {
                    // EscapeDataString percent-encodes spaces, & and similar characters, so the
                    // whole text stays within the q parameter.
                    web.CoreWebView2.Navigate("https://google.com/search?q=" + Uri.EscapeDataString(address));

                } else
                {
        

                    web.CoreWebView2.Navigate(address);
                }
                addressBox.Hide();
                e.Handled = true;
            } else
            {
                if(e.KeyChar == (char)Keys.Escape)
                {
                    addressBox.Hide();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Leaving the box hides it without navigating, just as Escape does.
        /// </summary>
        private void addressBox_Leave(object sender, EventArgs e)
        {
            addressBox.Hide();
        }

        private void labelMinimize_Click(object sender, EventArgs e)
        {
            Minimize();
        }
    }
}
