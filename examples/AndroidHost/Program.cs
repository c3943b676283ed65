// The host's part for the Android head, as Android would play it: starts the app's launcher activity
// (SplashScreen) on the Mono.Android stand-in with the app's folders under the folder given, then shows
// the current page as text after each command and reads one command a line from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Keycode = Android.Views.Keycode;
using MotionEventActions = Android.Views.MotionEventActions;
using Pribevel.Mobile.Droid;
using Xamarin.Forms;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: AndroidHost <folder>   (the app's data, the device's storage and images go under it)");
    return 2;
}

var root = Path.GetFullPath(args[0]);
Folder("PRIBEVEL_DATA_FOLDER", "data");
Folder("PRIBEVEL_DEVICE_STORAGE", "device");
Folder("PRIBEVEL_DEVICE_IMAGES", "images");
Folder("PRIBEVEL_PREFERENCES_FOLDER", "preferences");
Console.WriteLine($"folders under {root}; cloud: {Environment.GetEnvironmentVariable("PRIBEVEL_API_HOST") ?? "(PRIBEVEL_API_HOST not set)"}");

// What the app hands to the share sheet (the Xamarin.Essentials stand-in writes it to the trace log).
System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
ActivityHost.Start<SplashScreen>();
var shown = new List<VisualElement>();
Settle();
Show();

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    var command = words.Length > 0 ? words[0].ToLowerInvariant() : "";
    var rest = words.Length > 1 ? words[1] : "";
    try
    {
        switch (command)
        {
            case "":
            case "show":
                break;
            case "quit":
                return 0;
            case "tap":
                ActivityHost.Tap(Find(rest));
                break;
            case "type":
                var typed = rest.Split(' ', 2);
                if (Find(typed[0]) is Slider slider)
                    ActivityHost.Run(() => slider.Value = double.Parse(typed[1]));
                else
                    ActivityHost.TypeText((InputView)Find(typed[0]), typed.Length > 1 ? typed[1] : "");
                break;
            case "touch":
            case "drag":
                var p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var element = Find(p[0]);
                var points = p.Skip(1).Select(double.Parse).ToArray();
                ActivityHost.Touch(element, MotionEventActions.Down, points[0], points[1]);
                for (var i = 2; i + 1 < points.Length; i += 2)
                    ActivityHost.Touch(element, MotionEventActions.Move, points[i], points[i + 1]);
                ActivityHost.Touch(element, MotionEventActions.Up, points[^2], points[^1]);
                break;
            case "pinch":
                var q = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var pinched = Find(q[0]);
                var at = q.Skip(1).Select(double.Parse).ToArray();
                ActivityHost.Touch(pinched, MotionEventActions.Down, at[0], at[1], 0);
                ActivityHost.Touch(pinched, MotionEventActions.PointerDown, at[2], at[3], 1);
                for (var i = 4; i + 3 < at.Length; i += 4)
                {
                    ActivityHost.Touch(pinched, MotionEventActions.Move, at[i], at[i + 1], 0);
                    ActivityHost.Touch(pinched, MotionEventActions.Move, at[i + 2], at[i + 3], 1);
                }
                ActivityHost.Touch(pinched, MotionEventActions.PointerUp, at[^2], at[^1], 1);
                ActivityHost.Touch(pinched, MotionEventActions.Up, at[^4], at[^3], 0);
                break;
            case "reply":
                ActivityHost.AnswerPrompt(rest);
                break;
            case "hold":
                var held = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var pressed = Find(held[0]);
                var (x, y) = ActivityHost.Run(() => (pressed.Width / 2, pressed.Height / 2));
                ActivityHost.Touch(pressed, MotionEventActions.Down, x, y);
                System.Threading.Thread.Sleep(held.Length > 1 ? int.Parse(held[1]) : 1000);
                ActivityHost.Touch(pressed, MotionEventActions.Up, x, y);
                break;
            case "answer":
                ActivityHost.AnswerAlert(rest);
                break;
            case "back":
                ActivityHost.Back();
                break;
            case "menu":
                ActivityHost.Run(() => { if (ActivityHost.CurrentPage != null) ((FlyoutPage)ActivityHost.CurrentPage).IsPresented = true; });
                break;
            case "volup":
                ActivityHost.SendKey(Keycode.VolumeUp);
                break;
            case "voldown":
                ActivityHost.SendKey(Keycode.VolumeDown);
                break;
            default:
                Console.WriteLine("commands: tap <n|text>, type <n> <text|slider value>, touch <n> <x> <y>, drag <n> <x1> <y1> .. <xn> <yn>, hold <n> [ms], answer <button>, reply <text>, pinch <n> <ax> <ay> <bx> <by> .. (two fingers, a point pair a step), back, menu, volup, voldown, show, quit");
                Console.Write("> ");
                continue;
        }
    }
    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is IndexOutOfRangeException || e is ArgumentException)
    {
        Console.WriteLine("? " + e.Message);
        Console.Write("> ");
        continue;
    }
    Settle();
    Show();
}
return 0;

void Folder(string setting, string name)
{
    var path = Environment.GetEnvironmentVariable(setting) ?? Path.Combine(root, name);
    Directory.CreateDirectory(path);
    Environment.SetEnvironmentVariable(setting, path);
}

// The UI thread has gone quiet and the screen has stopped changing (work off the UI thread, such as a
// call to the cloud, ends with a change on it).
void Settle()
{
    var last = "";
    var since = DateTime.UtcNow;
    var end = DateTime.UtcNow.AddSeconds(15);
    while (DateTime.UtcNow < end)
    {
        ActivityHost.WaitForIdle(TimeSpan.FromSeconds(5));
        var now = ActivityHost.Run(() => Describe(new List<VisualElement>()));
        if (now != last)
        {
            last = now;
            since = DateTime.UtcNow;
        }
        else if (DateTime.UtcNow - since > TimeSpan.FromSeconds(1))
        {
            return;
        }
        System.Threading.Thread.Sleep(100);
    }
}

void Show()
{
    shown = new List<VisualElement>();
    Console.WriteLine(ActivityHost.Run(() => Describe(shown)));
    if (ActivityHost.ShownPrompt is string[] prompt)
        Console.WriteLine("prompt: " + string.Join(" | ", prompt.Select(Quote)) + "   (reply <text>)");
    if (ActivityHost.ShownAlert is string[] alert)
        Console.WriteLine("alert: " + string.Join(" | ", alert.Select(Quote)) + "   (answer <button>)");
    foreach (var toast in ActivityHost.TakeToasts())
        Console.WriteLine("toast: " + toast);
    foreach (var error in ActivityHost.TakeErrors())
        Console.WriteLine("error: " + error.GetType().Name + ": " + error.Message);
    Console.Write("> ");
}

VisualElement Find(string reference)
{
    if (int.TryParse(reference, out var n) && n >= 1 && n <= shown.Count)
        return shown[n - 1];
    return shown.FirstOrDefault(e => string.Equals(TextOf(e), reference, StringComparison.OrdinalIgnoreCase))
        ?? throw new ArgumentException("nothing shown as " + reference);
}

string Describe(List<VisualElement> numbered)
{
    var text = new StringBuilder();
    var page = ActivityHost.CurrentPage;
    if (page == null)
        return "(no page shown)";
    Walk(page, 0);
    return text.ToString().TrimEnd();

    void Walk(Element element, int depth)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            return;
        var indent = new string(' ', depth * 2);
        var line = Line(element);
        if (line != null)
        {
            if (element is VisualElement target && Interactive(target))
            {
                numbered.Add(target);
                line = $"[{numbered.Count}] {line}";
            }
            if (element is VisualElement { IsEnabled: false })
                line += " (disabled)";
            text.AppendLine(indent + line);
            depth++;
        }
        foreach (var child in Children(element))
            Walk(child, depth);
    }
}

// The pages a container shows: the top of a navigation stack, the flyout only while it is open.
IEnumerable<Element> Children(Element element)
{
    switch (element)
    {
        case NavigationPage navigation:
            return new Element[] { navigation.CurrentPage };
        case FlyoutPage flyout:
            return flyout.IsPresented ? new Element[] { flyout.Flyout, flyout.Detail } : new Element[] { flyout.Detail };
        case TabbedPage tabs:
            return new Element[] { tabs.CurrentPage };
        default:
            return ActivityHost.ShownChildren(element);
    }
}

bool Interactive(VisualElement element) =>
    element is InputView || element is Button || element is ImageButton || element is Switch || element is CheckBox
    || element is Slider || element is Picker || element is DatePicker || element is Xamarin.Forms.RadioButton || element is Cell
    || (element is View view && view.GestureRecognizers.Any());

string TextOf(VisualElement element) => element switch
{
    Button button => button.Text,
    Label label => label.Text ?? label.FormattedText?.ToString(),
    Entry entry => entry.Placeholder,
    _ => null
};

string Line(Element element) => element switch
{
    Page page => string.IsNullOrEmpty(page.Title) ? null : $"== {page.Title} ==",
    Label label => string.IsNullOrEmpty(TextOf(label)) ? null : Quote(TextOf(label)),
    Entry entry => $"entry {Quote(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text ?? "")}" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : $" ({entry.Placeholder})"),
    Editor editor => $"editor {Quote(editor.Text ?? "")}",
    SearchBar search => $"search {Quote(search.Text ?? "")}" + (string.IsNullOrEmpty(search.Placeholder) ? "" : $" ({search.Placeholder})"),
    Button button => $"button {Quote(button.Text ?? "")}",
    ImageButton image => $"image button {Name(image.Source)}",
    Switch toggle => "switch " + (toggle.IsToggled ? "on" : "off"),
    CheckBox box => "checkbox " + (box.IsChecked ? "on" : "off"),
    Xamarin.Forms.RadioButton radio => $"radio {Quote(radio.Content?.ToString() ?? "")}" + (radio.IsChecked ? " (chosen)" : ""),
    Slider slider => $"slider {slider.Value} ({slider.Minimum}-{slider.Maximum})",
    Picker picker => $"picker {Quote(picker.SelectedItem?.ToString() ?? "")}" + (string.IsNullOrEmpty(picker.Title) ? "" : $" ({picker.Title})"),
    TextCell cell => $"item {Quote(cell.Text ?? "")}" + (string.IsNullOrEmpty(cell.Detail) ? "" : " " + Quote(cell.Detail)),
    Cell _ => "item",
    OxyPlot.Xamarin.Forms.PlotView plot => $"plot {Quote(plot.Model?.Title ?? "")} [{string.Join("; ", plot.Model?.Axes.Select(axis => $"{axis.Position} {Quote(axis.Title ?? "")}") ?? [])}] "
        + string.Join("; ", plot.Model?.Series.Select(Plotted) ?? []),
    Image image when image.GestureRecognizers.Any() => $"image {Name(image.Source)}",
    View view when view.GestureRecognizers.Any() => "tappable " + view.GetType().Name,
    _ => null
};

// A series as drawn: its kind and title, its number of points, and its lowest and highest value with where each lies.
string Plotted(OxyPlot.Series.Series series)
{
    var points = (series as OxyPlot.Series.DataPointSeries)?.Points ?? [];
    var named = series.GetType().Name.Replace("Series", "").ToLowerInvariant() + " " + Quote(series.Title ?? "");
    if (points.Count == 0)
        return named + " 0 points";
    var (lowest, highest) = (points.MinBy(p => p.Y), points.MaxBy(p => p.Y));
    return $"{named} {points.Count} points, min {lowest.Y} at {lowest.X}, max {highest.Y} at {highest.X}";
}

string Name(ImageSource source) => source is FileImageSource file ? file.File : source?.GetType().Name ?? "";

string Quote(string value) => "\"" + value.Replace("\n", " ") + "\"";
