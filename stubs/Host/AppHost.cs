// Stand-in for the phone that hosts the tracker app: it sets up Xamarin.Forms on the Platform's main
// loop, hands in the app's services, creates App, sends Appearing/Disappearing when the top page
// changes, keeps the alerts the app shows, prints the top page as text and carries out a user's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Balloons.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using GMap = Xamarin.Forms.GoogleMaps.Map;

namespace Balloons.Host
{
    public class AppHost
    {
        public const string Help = "commands: type <entry> <text> | tick <box> | tap <button> | pick <item> | back | answer <button> | sleep | quit";

        private readonly Queue<AlertArguments> _alerts = new Queue<AlertArguments>();
        private Page _top;
        private string _shown;

        public Platform Platform { get; } = new Platform();
        public App App { get; private set; }
        public bool Closed { get; private set; }

        /// <summary>Where the screen is printed after each change; null prints nothing.</summary>
        public Action<string> Output;

        public static AppHost Start(Action<string> output = null)
        {
            var host = new AppHost { Output = output };
            Directory.CreateDirectory(Folders.AppData);
            Device.PlatformServices = host.Platform;
            // The idiom is fixed to Phone here whatever the screen, unlike a device, where
            // Xamarin.Forms sets it from the hardware.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            DependencyService.Register<ICommon, Common>();
            DependencyService.Register<IFileHelper, Host.FileHelper>();
            DependencyService.Register<IBth, Bth>();
            Common.Closed = host.Close;
            host.Platform.Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(host, Page.AlertSignalName, (page, alert) => host._alerts.Enqueue(alert));
                host.App = new App();
                host.App.MainPage.IsPlatformEnabled = true;
                host.App.SendStart();
            });
            host.Platform.Idle = host.Refresh;
            return host;
        }

        public Page TopPage => App.Navigation.ModalStack.LastOrDefault() ?? ((NavigationPage)App.MainPage).CurrentPage;

        public AlertArguments Alert => _alerts.Count > 0 ? _alerts.Peek() : null;

        private void Close()
        {
            Closed = true;
            Platform.Stop();
        }

        /// <summary>Sends Appearing / Disappearing when the top page changes and prints the screen when it changed.</summary>
        private void Refresh()
        {
            if (App == null)
                return;
            Page top = TopPage;
            if (top != _top)
            {
                _top?.SendDisappearing();
                _top = top;
                top.IsPlatformEnabled = true;
                top.SendAppearing();
            }
            string screen = Screen();
            if (screen != _shown)
                Output?.Invoke(_shown = screen);
        }

        private static IEnumerable<Element> Walk(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var e in Walk(child))
                    yield return e;
        }

        private static string Hex(Color c) => $"#{(int)(c.R * 255):X2}{(int)(c.G * 255):X2}{(int)(c.B * 255):X2}";

        public string Screen()
        {
            var page = TopPage;
            var text = new StringBuilder($"==== {page.GetType().Name}  background {Hex(page.BackgroundColor)}\n");
            foreach (var e in Walk(page))
            {
                switch (e)
                {
                    case Label l when !string.IsNullOrEmpty(l.Text):
                        text.AppendLine($"  {l.Text}");
                        break;
                    case Entry en:
                        text.AppendLine($"  [{en.StyleId}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}]  ({en.Placeholder})");
                        break;
                    case CheckBox cb:
                        text.AppendLine($"  {cb.StyleId} [{(cb.IsChecked ? "x" : " ")}]");
                        break;
                    case Button b:
                        text.AppendLine($"  <{b.Text}>");
                        break;
                    case ListView lv:
                        foreach (var item in lv.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                            text.AppendLine($"  - {item}");
                        break;
                    case GMap map:
                        if (map.Region != null)
                            text.AppendLine($"  map centre {map.Region.Center}, radius {map.Region.Radius.Meters} m");
                        foreach (var pin in map.Pins.ToList())
                            text.AppendLine($"  pin {pin.Address} \"{pin.Label}\" at {pin.Position}");
                        foreach (var circle in map.Circles.ToList())
                            text.AppendLine($"  circle {circle.Radius.Meters} m around {circle.Center}");
                        break;
                }
            }
            foreach (var alert in _alerts)
                text.AppendLine($"  ALERT {alert.Title}: {alert.Message}  <{alert.Accept}> <{alert.Cancel}>");
            return text.ToString();
        }

        /// <summary>Carries out one command on the main thread; returns what went wrong, or null.</summary>
        public string Command(string line) => Platform.Invoke(() => Run(line.Trim()));

        private string Run(string line)
        {
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.FirstOrDefault() ?? "", arg = words.Length > 1 ? words[1] : "";
            var page = TopPage;
            switch (verb)
            {
                case "type":
                    string[] parts = arg.Split(' ', 2);
                    var entry = page.FindByName<Entry>(parts[0]);
                    if (entry == null) return "no entry " + parts[0];
                    entry.Text = parts.Length > 1 ? parts[1] : "";
                    return null;
                case "tick":
                    var box = page.FindByName<CheckBox>(arg);
                    if (box == null) return "no check box " + arg;
                    box.IsChecked = !box.IsChecked;
                    return null;
                case "tap":
                    // Matching runs over every logical child, hidden or not, and ignores case, so
                    // a button a user could not see can still be tapped here.
                    var button = Walk(page).OfType<Button>().FirstOrDefault(b => string.Equals(b.Text, arg, StringComparison.OrdinalIgnoreCase));
                    if (button == null) return "no button " + arg;
                    button.SendClicked();
                    return null;
                case "pick":
                    var list = Walk(page).OfType<ListView>().FirstOrDefault();
                    var item = list?.ItemsSource?.Cast<object>().FirstOrDefault(i => i.ToString() == arg);
                    if (item == null) return "no item " + arg;
                    list.SelectedItem = item;
                    return null;
                case "back":
                    if (!page.SendBackButtonPressed() && App.Navigation.ModalStack.Count > 0)
                        App.Navigation.PopModalAsync();
                    return null;
                case "answer":
                    var alert = Alert;
                    if (alert == null) return "no alert";
                    _alerts.Dequeue();
                    // Any text other than the exact Accept label counts as Cancel, whereas on a
                    // device only the buttons shown can be pressed.
                    alert.SetResult(arg == alert.Accept);
                    return null;
                case "sleep":
                    App.SendSleep();
                    return null;
                case "quit":
                    Close();
                    return null;
                default:
                    return Help;
            }
        }
    }
}
