using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using MPGuinoBlue;
using Stubs;

namespace Example;

/// <summary>
/// Plays the phone's part: starts the app as the platform would, reads its screen, taps, types and goes back.
/// </summary>
public class Phone
{
    public Phone()
    {
        DispatcherProvider.SetCurrent(new ImmediateDispatcherProvider());
        App = MauiProgram.CreateMauiApp();
        Window = (Window)App.Services.GetRequiredService<IApplication>().CreateWindow(null);
    }

    public MauiApp App { get; }
    public Window Window { get; }
    public Page Page => Window.Page is NavigationPage navigation ? navigation.CurrentPage : Window.Page!;

    /// <summary>
    /// The current page's title, then the text of each visible Label, Button and Entry, in tree order.
    /// </summary>
    public List<string> Screen() =>
        [$"== {Page.Title}", .. Visible(Page).Select(Text).Where(text => !string.IsNullOrEmpty(text)).Cast<string>()];

    /// <summary>
    /// Taps the first visible Button, or Label with a tap gesture, whose text is the given one.
    /// </summary>
    public bool Tap(string text)
    {
        var view = Visible(Page).FirstOrDefault(view => Text(view) == text && (view is Button || Taps(view).Any()));
        if (view is Button button)
            ((IButtonController)button).SendClicked();
        else if (view != null && Taps(view).First() is var tap)
            tap.Command?.Execute(tap.CommandParameter);
        return view != null;
    }

    /// <summary>
    /// Types the text into the Nth visible Entry, counted from 1.
    /// </summary>
    public void Type(int number, string text) => Visible(Page).OfType<Entry>().ElementAt(number - 1).Text = text;

    public void Back() => Window.Page!.SendBackButtonPressed();

    static IEnumerable<TapGestureRecognizer> Taps(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>();

    static string? Text(View view) => view switch
    {
        Label label => label.Text,
        Button button => button.Text,
        Entry entry => entry.Text,
        _ => null
    };

    static IEnumerable<View> Visible(Element element) =>
        ((IVisualTreeElement)element).GetVisualChildren().OfType<View>().Where(view => view.IsVisible)
            .SelectMany(view => Visible(view).Prepend(view));
}
