/*
 * Declares a disposable text-to-speech service with initialisation, speaking and a query for
 * installed languages.
 */
using Refractored.Xam.TTS.Abstractions;
using System;
using System.Collections.Generic;

namespace Refractored.Xam.TTS.Abstractions
{
        public interface ITextToSpeech : IDisposable
        {
        void Init();
        /// <summary>
        /// Every tuning argument is optional, and null leaves locale, pitch, rate and volume to the
        /// implementer.
        /// </summary>
        void Speak(string text, bool queue = false, CrossLocale? crossLocale = null, float? pitch = null, float? speakRate = null, float? volume = null);
        IEnumerable<CrossLocale> GetInstalledLanguages();
    }
}
