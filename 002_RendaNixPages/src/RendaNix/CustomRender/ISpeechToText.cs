/*
 * Contract with start and stop calls and a textChanged event carrying recognition arguments.
 */
using System;
using Xamarin.Forms;

namespace RendaNix.CustomRender
{
    public interface ISpeechToText
    {
        void Start();
        void Stop();
        event EventHandler<EventArgsVoiceRecognition> textChanged;
    }
}
