/*
 * Runs Tab forms end to end on one background STA thread, against a loopback HTTP server that each
 * test instance starts on a free port. Every access to a form goes through On, which invokes on a
 * hidden control made on that thread, and waits use Until, which polls a condition there. The
 * server answers each connection with one response from files and records path and user agent, so
 * tests can count fetches. Tests reach Tab's private fields and protected handlers by reflection,
 * and Dispose closes all open forms and stops the listener.
 */
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Microsoft.Web.WebView2.WinForms;
using Warp;
using Xunit;

namespace Tests
{
    // Drives Tab windows on one UI thread, on pages served from 127.0.0.1.
    public class TabTests : IDisposable
    {
        /// <summary>
        /// Selects non-public instance members, which Field, Raise, HitTest and State need to reach
        /// Tab's private controls and protected handlers.
        /// </summary>
        const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Static, so the UI thread starts once and is shared by every test instance; forms created
        /// through On belong to it.
        /// </summary>
        static readonly Control ui = StartUi();
        /// <summary>
        /// Port 0 lets the system pick a free port, read back in the constructor.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Paths served by this instance; any other path gets a 404 with an empty body.
        /// </summary>
        readonly Dictionary<string, (string Type, byte[] Body)> files = new Dictionary<string, (string, byte[])>();
        /// <summary>
        /// Appended by the server thread and read by tests, so both sides lock on the list.
        /// </summary>
        readonly List<(string Path, string UserAgent)> requests = new List<(string, string)>();
        readonly string root;

        public TabTests()
        {
            listener.Start();
            root = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            // A background thread, so the blocked accept never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        [Fact]
        public void OpensServedPageWithItsTitleAndMobileUserAgent()
        {
            // The stub's default user agent names Linux, so a recorded Android 14 agent shows the
            // tab replaced it before loading.
            var tab = Open(Page("/page", "Served page"), "Served page");
            Assert.Equal("Served page", On(() => Field<Label>(tab, "labelCaption").Text));
            lock (requests)
            {
                Assert.Contains(requests, request => request.Path == "/page" && request.UserAgent.Contains("Android 14"));
            }
        }

        [Fact]
        public void HomePageShowsMappedNameFetchesNoIconAndShutsDownOnExit()
        {
            // Served at the root path, whose caption is expected to read Warp instead of the page
            // title; its script defines the warp.shutdown hook that the exit button should call.
            var tab = Open(Page("/", "Evnevel", "<link rel='icon' href='/red.png'><script>var warp = { shutdown: () => document.title = 'down' };</script>"), "Warp");
            Click(tab, "labelExit");
            // ExecuteScriptAsync returns JSON, hence the quotes; the changed title shows the hook
            // ran while the form stayed open.
            Assert.Equal("\"down\"", Script(tab, "document.title"));
            Assert.False(On(() => tab.IsDisposed));
            Assert.Equal(0, Requests("/red.png") + Requests("/favicon.ico"));
        }

        [Fact]
        public void ShowsFaviconFromIconLinkElseFaviconIco()
        {
            files["/red.png"] = ("image/png", Picture(Color.Red, false));
            // The relative href resolves against /linked to /red.png, served as a red PNG.
            var linked = Open(Page("/linked", "Linked", "<link rel='shortcut icon' href='red.png'>"), "Linked");
            Until(() => Shows(linked, Color.Red));
            // Served only now, so the second page, which has no icon link, must fall back to
            // /favicon.ico to turn lime.
            files["/favicon.ico"] = ("image/x-icon", Picture(Color.Lime, true));
            var plain = Open(Page("/plain", "Plain"), "Plain");
            Until(() => Shows(plain, Color.Lime));
        }

        [Fact]
        public void HandlesPageMessages()
        {
            var other = Page("/other", "Other");
            var next = Page("/next", "Next");
            var tab = Open(Page("/messages", "Messages", "<link rel='icon' href='/m.png'><script>var toasts = []; function toast(text) { toasts.push(text); } function send(message) { chrome.webview.postMessage(message); }</script>"), "Messages");
            // A plain URL posted by the page is expected to open another Tab on it.
            Script(tab, "send('" + other + "')");
            Until(() => Application.OpenForms.OfType<Tab>().Any(form => form.Text == "Other"));
            // The JSON form with method tab also opens a tab, and the page's toast function
            // receives the acknowledgment checked below.
            Script(tab, "send(JSON.stringify({ method: 'tab', id: '1', args: ['" + next + "'] }))");
            Until(() => Application.OpenForms.OfType<Tab>().Any(form => form.Text == "Next"));
            Assert.Equal("[\"Message recived : tab\"]", Script(tab, "toasts"));
            // The icon link is fetched once on load and again for the icon message, so the count
            // goes from 1 to 2.
            Until(() => Requests("/m.png") == 1);
            Script(tab, "send('icon')");
            Until(() => Requests("/m.png") == 2);
            var states = new Dictionary<string, (bool Visible, FormWindowState State)>();
            // Multicast handlers run in the order they were added, so this one, added last,
            // records the window state after the handlers already attached have acted; it runs on
            // the UI thread like Until's condition, so the dictionary needs no lock.
            On(() => Field<WebView2>(tab, "web").CoreWebView2.WebMessageReceived += (sender, args) => states[args.TryGetWebMessageAsString()] = (tab.Visible, State(tab)));
            Script(tab, "send('minimize')");
            Script(tab, "send('restore')");
            Until(() => states.ContainsKey("restore"));
            // Minimize keeps the form visible, and restore leaves it maximized, as read through
            // State.
            Assert.Equal((true, FormWindowState.Minimized), states["minimize"]);
            Assert.Equal((true, FormWindowState.Maximized), states["restore"]);
            Script(tab, "send('fullscreen')");
            Until(() => tab.Size == Screen.PrimaryScreen.WorkingArea.Size);
            On(() => Field<WebView2>(tab, "web").CoreWebView2.Navigate(Page("/foreign", "Foreign").Replace("127.0.0.1", "localhost")));
            Until(() => tab.Text == "Foreign");
            Script(tab, "chrome.webview.postMessage('close')");
            Assert.False(On(() => tab.IsDisposed));
            // Going back to the served origin makes the same close message dispose the form.
            Click(tab, "labelBack");
            Until(() => tab.Text == "Messages");
            Script(tab, "send('close')");
            Until(() => tab.IsDisposed);
        }

        [Fact]
        public void RightClickShowsFilteredMenuThatRefreshes()
        {
            var tab = Open(Page("/menu", "Menu"), "Menu");
            var web = Field<WebView2>(tab, "web");
            // Calls the protected handler directly; the stub offers five items and the tab is
            // expected to leave only Refresh.
            Raise(web, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 20, 20, 0));
            var items = On(() => web.ContextMenuStrip.Items.Cast<ToolStripItem>().ToList());
            Assert.Equal(new[] { "&Refresh" }, items.Select(item => item.Text));
            On(() => items[0].PerformClick());
            // Refresh reloads through history, so the server sees /menu a second time.
            Until(() => Requests("/menu") == 2);
        }

        [Fact]
        public void CaptionButtonsDriveHistoryAndWindow()
        {
            var second = Page("/second", "Second");
            var tab = Open(Page("/first", "First"), "First");
            On(() => Field<WebView2>(tab, "web").CoreWebView2.Navigate(second));
            Until(() => tab.Text == "Second");
            Click(tab, "labelBack");
            Until(() => tab.Text == "First");
            Click(tab, "labelForward");
            Until(() => tab.Text == "Second");
            Click(tab, "labelReload");
            // The navigation, the forward step and this reload each fetch /second, making 3.
            Until(() => Requests("/second") == 3);
            Click(tab, "labelRestore");
            Until(() => tab.Size == Screen.PrimaryScreen.WorkingArea.Size);
            // Click and read happen in one UI call, so the state is read before the message loop
            // handles anything else.
            Assert.Equal((true, FormWindowState.Minimized), On(() =>
            {
                Click(tab, "labelMinimize");
                return (tab.Visible, State(tab));
            }));
            Click(tab, "labelExit");
            // Unlike the home page, exit on any other page disposes the form.
            Assert.True(On(() => tab.IsDisposed));
        }

        [Fact]
        public void AddressBoxNavigatesSearchesAndHides()
        {
            var target = Page("/target", "Target");
            var tab = Open(Page("/start", "Start"), "Start");
            var box = Field<TextBox>(tab, "addressBox");
            string searched = null;
            // Cancels every https navigation and records its address, so searches reach no
            // network; the stub reads Cancel only after all handlers have run.
            On(() => Field<WebView2>(tab, "web").NavigationStarting += (sender, args) =>
            {
                if (args.Uri.StartsWith("https:"))
                {
                    searched = args.Uri;
                    args.Cancel = true;
                }
            });
            Click(tab, "labelCaption");
            // The caption click shows the box holding the current address, root plus start.
            Assert.Equal(root + "start", On(() => box.Visible ? box.Text : null));
            On(() => box.Text = target);
            Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
            Assert.False(On(() => box.Visible));
            Until(() => tab.Text == "Target");
            Click(tab, "labelCaption");
            On(() => box.Text = "two words");
            Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
            // A query with a space becomes a Google search URL with the space encoded as %20.
            Assert.Equal("https://google.com/search?q=two%20words", searched);
            Click(tab, "labelCaption");
            // Escape, character 27, hides the box, as does losing focus below.
            Raise(box, "OnKeyPress", new KeyPressEventArgs((char)27));
            Assert.False(On(() => box.Visible));
            Click(tab, "labelCaption");
            Raise(box, "OnLeave", EventArgs.Empty);
            Assert.False(On(() => box.Visible));
        }

        [Fact]
        public void PaintsCaptionLaysOutWebViewAndHitTestsFrame()
        {
            var tab = Open(Page("/frame", "Frame"), "Frame");
            On(() => tab.ClientSize = new Size(500, 400));
            // The web view is expected to keep 2 pixels on the left, right and bottom and 35 on
            // top: 2 + 496 + 2 = 500 and 35 + 363 + 2 = 400.
            Until(() => Field<WebView2>(tab, "web").Bounds == new Rectangle(2, 35, 496, 363));
            var bitmap = new Bitmap(500, 400);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                Raise(tab, "OnPaint", new PaintEventArgs(graphics, new Rectangle(0, 0, 500, 400)));
            }
            // The caption strip paints black, the web view's area stays fully transparent, and
            // some pixel in the bottom-right 16 by 16 block, x 484 to 499 and y 384 to 399, is
            // painted.
            Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(250, 20).ToArgb());
            Assert.Equal(0, bitmap.GetPixel(250, 200).A);
            Assert.Contains(Enumerable.Range(0, 256), i => bitmap.GetPixel(484 + i % 16, 384 + i / 16).A != 0);
            Assert.Equal(2, HitTest(tab, new Point(250, 20)));
            // Moves the cursor to the same corner, so the cursor position agrees with the point in
            // the message.
            On(() => Cursor.Position = tab.PointToScreen(new Point(499, 399)));
            Assert.Equal(17, HitTest(tab, new Point(499, 399)));
        }

        public void Dispose()
        {
            // Closes every form the test opened, tabs opened by page messages included; OpenForms
            // is copied first since disposing forms changes it.
            On(() =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Dispose();
                }
            });
            // Stopping the listener makes the blocked accept in Serve throw, ending that thread.
            listener.Stop();
        }

        /// <summary>
        /// Creating the control's handle on the new STA thread ties Invoke to that thread; ready
        /// holds the caller until the handle exists, and Application.Run with no form keeps the
        /// loop pumping for the rest of the process.
        /// </summary>
        static Control StartUi()
        {
            Control control = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control;
        }

        // A plain socket: under the test host, Mono's HttpListener left the first request of a run unanswered.
        void Serve()
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                using (var client = connection)
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // A request line such as GET /page HTTP/1.1 gives /page as its second word.
                    var path = reader.ReadLine().Split(' ')[1];
                    string line, userAgent = null;
                    while ((line = reader.ReadLine()) != "")
                    {
                        if (line.StartsWith("User-Agent: "))
                        {
                            // 12 is the length of "User-Agent: ".
                            userAgent = line.Substring(12);
                        }
                    }
                    lock (requests)
                    {
                        requests.Add((path, userAgent));
                    }
                    var found = files.TryGetValue(path, out var file);
                    // A missing path gets HTTP/1.1 404 Not Found with Content-Length: 0;
                    // Connection: close and the using block end each connection after one
                    // response.
                    var head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK\r\nContent-Type: " + file.Type : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: " + (found ? file.Body.Length : 0) + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    if (found)
                    {
                        stream.Write(file.Body, 0, file.Body.Length);
                    }
                }
            }
        }

        string Page(string path, string title, string head = "")
        {
            // The page's title and body text both come from title, with head inserted after the
            // title; a path of /page returns root plus page.
            files[path] = ("text/html", Encoding.UTF8.GetBytes("<html><head><title>" + title + "</title>" + head + "</head><body>" + title + " text</body></html>"));
            return root + path.Substring(1);
        }

        int Requests(string path)
        {
            lock (requests)
            {
                return requests.Count(request => request.Path == path);
            }
        }

        /// <summary>
        /// A 16 by 16 image of one color, saved as an icon for favicon.ico or as PNG otherwise.
        /// </summary>
        static byte[] Picture(Color color, bool icon)
        {
            var bitmap = new Bitmap(16, 16);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
            }
            var stream = new MemoryStream();
            if (icon)
            {
                Icon.FromHandle(bitmap.GetHicon()).Save(stream);
            }
            else
            {
                bitmap.Save(stream, ImageFormat.Png);
            }
            return stream.ToArray();
        }

        static bool Shows(Tab tab, Color color)
        {
            // Compares the center pixel, 8,8, of both the caption picture and the window icon, so
            // a favicon must reach both.
            var favicon = new Bitmap(Field<PictureBox>(tab, "faviconPicture").Image);
            return favicon.GetPixel(8, 8).ToArgb() == color.ToArgb() && tab.Icon.ToBitmap().GetPixel(8, 8).ToArgb() == color.ToArgb();
        }

        static Tab Open(string url, string title)
        {
            var loaded = false;
            var tab = On(() =>
            {
                var created = new Tab(url, url);
                // Attached before Show, so the first load cannot complete unseen; loaded and the
                // caption are read on the UI thread through Until.
                Field<WebView2>(created, "web").NavigationCompleted += (sender, args) => loaded = true;
                created.Show();
                return created;
            });
            Until(() => loaded && tab.Text == title);
            return tab;
        }

        static string Script(Tab tab, string script)
        {
            // Result blocks the test thread, not the UI thread, so the stub's continuation after
            // Task.Yield can still run on the UI loop.
            return On(() => Field<WebView2>(tab, "web").ExecuteScriptAsync(script)).Result;
        }

        static int HitTest(Tab tab, Point point)
        {
            return On(() =>
            {
                var screen = tab.PointToScreen(point);
                // Packs the screen point with Y in the high 16 bits and X in the low ones: screen
                // 300,150 gives 150 << 16 | 300 = 9830700.
                var message = new object[] { Message.Create(tab.Handle, 0x84, IntPtr.Zero, (IntPtr)(screen.Y << 16 | screen.X)) };
                // WndProc takes its message by reference, so Invoke writes the handled message
                // back into the array, where Result is read.
                typeof(Tab).GetMethod("WndProc", hidden).Invoke(tab, message);
                return (int)((Message)message[0]).Result;
            });
        }

        // Mono reads WindowState back from the X server, where no window manager minimizes or maximizes,
        // and keeps what it read; until then, this field holds the state that the form asked for.
        static FormWindowState State(Tab tab)
        {
            return (FormWindowState)typeof(Form).GetField("window_state", hidden).GetValue(tab);
        }

        static T Field<T>(Tab tab, string name)
        {
            return (T)typeof(Tab).GetField(name, hidden).GetValue(tab);
        }

        static void Click(Tab tab, string label)
        {
            // Calls the protected OnClick, which raises Click without any mouse input.
            Raise(Field<Control>(tab, label), "OnClick", EventArgs.Empty);
        }

        static void Raise(Control control, string method, EventArgs args)
        {
            // The method is looked up on Control, but Invoke dispatches virtually, so overrides in
            // Tab or TextBox run.
            On(() => typeof(Control).GetMethod(method, hidden).Invoke(control, new object[] { args }));
        }

        static T On<T>(Func<T> function)
        {
            // Control.Invoke runs the delegate synchronously on the UI thread and passes back its
            // result or exception.
            return (T)ui.Invoke(function);
        }

        static void On(Action action)
        {
            ui.Invoke(action);
        }

        static void Until(Func<bool> condition)
        {
            // Checks on the UI thread every 50 ms and fails after about 10 seconds.
            for (var waited = 0; !On(condition); waited += 50)
            {
                Assert.True(waited < 10000, "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
