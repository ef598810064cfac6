// Stand-in for Plugin.TextToSpeech (package not served here): CrossTextToSpeech.Current.Speak,
// the called members only. Speech is what the device says, printed as "speak: <text>".
using System.Threading;
using System.Threading.Tasks;
using Plugin.TextToSpeech.Abstractions;

namespace Plugin.TextToSpeech.Abstractions
{
    public interface ITextToSpeech
    {
        Task Speak(string text, CancellationToken? cancelToken = null);
    }
}

namespace Plugin.TextToSpeech
{
    public static class CrossTextToSpeech
    {
        public static ITextToSpeech Current { get; } = new TextToSpeechImplementation();

        private class TextToSpeechImplementation : ITextToSpeech
        {
            public Task Speak(string text, CancellationToken? cancelToken = null)
            {
                if (cancelToken?.IsCancellationRequested == true)
                    return Task.CompletedTask;
                StandIn.DeviceOutput.Print("speak", text);
                return Task.CompletedTask;
            }
        }
    }
}
