// Stand-in for the MAUI platform's dispatcher (no platform here): its dispatcher runs each action right away.
using Microsoft.Maui.Dispatching;

namespace Stubs;

public class ImmediateDispatcherProvider : IDispatcherProvider
{
    readonly ImmediateDispatcher dispatcher = new();

    public IDispatcher? GetForCurrentThread() => dispatcher;
}

class ImmediateDispatcher : IDispatcher
{
    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("no platform timer here");
}
