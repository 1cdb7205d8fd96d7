// Stands in for CoreWebView2 and the Edge runtime behind it, which don't exist on this machine:
// pages come over HTTP, AngleSharp parses them and Jint runs their scripts.
using System.Net.Http;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Jint.Native.Promise;
using Jint.Runtime.Interop;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        static readonly HttpClient http = new HttpClient();
        static readonly TypeResolver resolver = new TypeResolver { MemberNameComparer = StringComparer.OrdinalIgnoreCase };
        static readonly Dictionary<string, Storage> storages = new Dictionary<string, Storage>();
        /// <summary>
        /// The page's window gets only postMessage, a fetch, a localStorage with getItem and
        /// setItem kept in memory per origin for the life of the process, and a FileReader whose
        /// readAsDataURL calls onloadend before returning; in a browser localStorage persists and
        /// FileReader reports its result asynchronously.
        /// </summary>
        const string browser = @"host =>
        {
            window.chrome = { webview: { postMessage: message => host.postMessage(message) } };
            window.fetch = url => host.fetch(url);
            window.localStorage = host.localStorage;
            window.FileReader = class
            {
                readAsDataURL(blob)
                {
                    try
                    {
                        this.result = 'data:' + blob.type + ';base64,' + blob.base64;
                    }
                    catch (error)
                    {
                        this.onerror?.(error);
                        return;
                    }
                    this.onloadend?.();
                }
            };
        }";
        readonly WinForms.WebView2 view;
        readonly SynchronizationContext context = SynchronizationContext.Current;
        readonly List<Uri> history = new List<Uri>();
        int current = -1;
        IDocument document;
        Engine engine;

        internal CoreWebView2(WinForms.WebView2 view)
        {
            this.view = view;
            Open(new Uri("about:blank"), new HtmlParser().ParseDocument(""));
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;

        internal string Text => document.Body?.TextContent;

        public void Navigate(string uri)
        {
            var address = new Uri(uri);
            Load(address, () =>
            {
                history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(address);
                current++;
            });
        }

        public void Reload()
        {
            Go(0);
        }

        public void GoBack()
        {
            Go(-1);
        }

        public void GoForward()
        {
            Go(1);
        }

        void Go(int step)
        {
            var entry = current + step;
            if (entry >= 0 && entry < history.Count)
            {
                Load(history[entry], () => current = entry);
            }
        }

        async void Load(Uri address, Action commit)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs { Uri = address.AbsoluteUri };
            view.OnNavigationStarting(starting);
            if (starting.Cancel)
            {
                return;
            }
            commit();
            view.source = address;
            var success = true;
            string html;
            try
            {
                html = await (await Get(address)).Content.ReadAsStringAsync();
            }
            catch (HttpRequestException)
            {
                success = false;
                html = "<title>" + address.Host + "</title>";
            }
            Open(address, await BrowsingContext.New().OpenAsync(request => request.Content(html).Address(address)));
            // Only inline scripts run, and one that throws is logged and skipped; unlike a
            // browser, scripts with a src attribute are never loaded.
            foreach (var script in document.Scripts.Where(script => !script.HasAttribute("src")))
            {
                try
                {
                    engine.Execute(script.Text);
                }
                catch (Exception error)
                {
                    Console.WriteLine(error.Message);
                }
            }
            view.OnNavigationCompleted(new CoreWebView2NavigationCompletedEventArgs { IsSuccess = success });
        }

        void Open(Uri address, IDocument page)
        {
            document = page;
            engine = new Engine(options => options.Interop.TypeResolver = resolver);
            var origin = address.GetLeftPart(UriPartial.Authority);
            if (!storages.ContainsKey(origin))
            {
                storages[origin] = new Storage();
            }
            engine.SetValue("window", engine.Global);
            engine.SetValue("document", document);
            engine.SetValue("console", new { log = new Action<object>(Console.WriteLine) });
            engine.Invoke(engine.Evaluate(browser), new Host(this, storages[origin], address.AbsoluteUri));
        }

        Task<HttpResponseMessage> Get(Uri address)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, address);
            request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgent);
            return http.SendAsync(request);
        }

        public async Task<string> ExecuteScriptAsync(string javaScript)
        {
            await Task.Yield();
            string json;
            try
            {
                var result = new JsonSerializer(engine).Serialize(engine.Evaluate(javaScript));
                json = result.IsUndefined() ? "null" : result.ToString();
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                json = "null";
            }
            return json;
        }

        async Task Fetch(Engine engine, Uri address, ManualPromise promise)
        {
            try
            {
                var response = await Get(address);
                var blob = new Blob(response.Content.Headers.ContentType?.MediaType, await response.Content.ReadAsByteArrayAsync());
                promise.Resolve(JsValue.FromObject(engine, new Response(response.IsSuccessStatusCode, blob)));
            }
            catch (HttpRequestException error)
            {
                promise.Reject(error.Message);
            }
            engine.Advanced.ProcessTasks();
        }

        internal ContextMenuStrip RequestContextMenu()
        {
            var args = new CoreWebView2ContextMenuRequestedEventArgs();
            args.MenuItems.Add(new CoreWebView2ContextMenuItem("back", "&Back", GoBack));
            args.MenuItems.Add(new CoreWebView2ContextMenuItem("forward", "&Forward", GoForward));
            args.MenuItems.Add(new CoreWebView2ContextMenuItem("refresh", "&Refresh", Reload));
            // The menu always starts from these five items, and Save as and Print have no action,
            // so they show disabled, unlike the working ones in WebView2.
            args.MenuItems.Add(new CoreWebView2ContextMenuItem("saveAs", "Save &as", null));
            args.MenuItems.Add(new CoreWebView2ContextMenuItem("print", "&Print", null));
            ContextMenuRequested?.Invoke(this, args);
            var menu = new ContextMenuStrip();
            foreach (var item in args.MenuItems)
            {
                menu.Items.Add(item.Label, null, (sender, e) => item.action()).Enabled = item.action != null;
            }
            return menu;
        }

        class Host
        {
            readonly CoreWebView2 core;
            readonly string source;

            public Host(CoreWebView2 core, Storage localStorage, string source)
            {
                this.core = core;
                LocalStorage = localStorage;
                this.source = source;
            }

            public Storage LocalStorage { get; }

            public void PostMessage(string message)
            {
                core.context.Post(_ => core.WebMessageReceived?.Invoke(core, new CoreWebView2WebMessageReceivedEventArgs(message, source)), null);
            }

            public JsValue Fetch(string url)
            {
                var promise = core.engine.Advanced.RegisterPromise();
                _ = core.Fetch(core.engine, new Uri(core.view.Source, url), promise);
                return promise.Promise;
            }
        }

        class Storage
        {
            readonly Dictionary<string, string> items = new Dictionary<string, string>();

            public void SetItem(string key, string value)
            {
                items[key] = value;
            }

            public string GetItem(string key)
            {
                return items.TryGetValue(key, out var value) ? value : null;
            }
        }

        /// <summary>
        /// Fetch responses offer only ok and blob(), and a blob only its type and base64 content,
        /// far less than a browser's Response and Blob.
        /// </summary>
        class Response
        {
            readonly Blob blob;

            public Response(bool ok, Blob blob)
            {
                Ok = ok;
                this.blob = blob;
            }

            public bool Ok { get; }

            public Blob Blob()
            {
                return blob;
            }
        }

        class Blob
        {
            public Blob(string type, byte[] bytes)
            {
                Type = type;
                Base64 = Convert.ToBase64String(bytes);
            }

            public string Type { get; }

            public string Base64 { get; }
        }
    }

    public class CoreWebView2Environment
    {
    }

    public class CoreWebView2Settings
    {
        /// <summary>
        /// A fixed user agent, where WebView2 reports its Edge browser's own by default.
        /// </summary>
        public string UserAgent { get; set; } = "Mozilla/5.0 (X11; Linux x86_64) WebView2";
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; internal set; }

        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        readonly string message;

        internal CoreWebView2WebMessageReceivedEventArgs(string message, string source)
        {
            this.message = message;
            Source = source;
        }

        public string Source { get; }

        public string TryGetWebMessageAsString()
        {
            return message;
        }
    }

    public class CoreWebView2ContextMenuItem
    {
        internal readonly Action action;

        internal CoreWebView2ContextMenuItem(string name, string label, Action action)
        {
            Name = name;
            Label = label;
            this.action = action;
        }

        public string Name { get; }

        public string Label { get; }
    }

    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        public IList<CoreWebView2ContextMenuItem> MenuItems { get; } = new List<CoreWebView2ContextMenuItem>();
    }
}
