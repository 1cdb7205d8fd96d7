/*
 * Opens one Tab window on the first command-line argument as URL, or on Google's home page when
 * none is given.
 */
namespace Warp
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "https://google.com";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Tab(url, url));
        }
    }
}
