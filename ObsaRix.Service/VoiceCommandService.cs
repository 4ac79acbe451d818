/*
 * Loads a Vosk speech model and one recognizer at construction, then turns microphone audio into
 * recognized sentences. Start opens a 16 kHz, 16-bit mono capture whose buffers all go to the
 * shared recognizer. Each finished utterance's text, with spaces removed, is raised through
 * OnKeywordRecognized. Start does nothing while a capture is open, and Stop disposes the capture
 * but keeps the model and recognizer, so Start and Stop can alternate.
 */
using System;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using Vosk;

namespace ObsaRix.Service
{
    /// <summary>
    /// 语音指令：麦克风（16kHz 单声道）送入 Vosk 识别，每识别出一句触发 OnKeywordRecognized
    /// </summary>
    public class VoiceCommandService
    {
        /// <summary>
        /// Used by both the recognizer and the capture format, so the audio handed to Vosk matches
        /// the rate it expects.
        /// </summary>
        private const int SampleRate = 16000;
        private readonly Vosk.Model mModel;
        private readonly VoskRecognizer mRecognizer;
        private WaveInEvent? mWaveIn;

        /// <summary>
        /// 识别出一句话（已去掉空格）
        /// </summary>
        public event Action<string>? OnKeywordRecognized;

        public VoiceCommandService(string modelDirectory)
        {
            mModel = new Vosk.Model(modelDirectory);
            mRecognizer = new VoskRecognizer(mModel, SampleRate);
        }

        /// <summary>
        /// 开始监听（没有麦克风时抛出异常）
        /// </summary>
        public void Start()
        {
            if (mWaveIn != null)
            {
                return;
            }
            if (WaveInEvent.DeviceCount == 0)
            {
                throw new InvalidOperationException("未检测到麦克风设备");
            }
            var waveIn = new WaveInEvent { WaveFormat = new WaveFormat(SampleRate, 16, 1) };
            waveIn.DataAvailable += (s, e) =>
            {
                // AcceptWaveform returns true only when the recognizer judges an utterance
                // finished; only then does Result() hold its final text.
                if (mRecognizer.AcceptWaveform(e.Buffer, e.BytesRecorded))
                {
                    // A missing "text" field becomes an empty string, and spaces are stripped, so
                    // "a b c" is raised as "abc".
                    string text = (JObject.Parse(mRecognizer.Result())["text"]?.ToString() ?? "").Replace(" ", "");
                    if (text != "")
                    {
                        // DataAvailable is raised on the capture's background thread, so
                        // subscribers that touch the UI must marshal to it themselves.
                        OnKeywordRecognized?.Invoke(text);
                    }
                }
            };
            // 开始录音成功后才记下，失败时下次 Start 会重试
            waveIn.StartRecording();
            mWaveIn = waveIn;
        }

        /// <summary>
        /// 停止监听（保留模型，可再次 Start）
        /// </summary>
        public void Stop()
        {
            // Calling Stop when nothing was started does nothing; clearing the field lets the next
            // Start build a fresh capture.
            mWaveIn?.StopRecording();
            mWaveIn?.Dispose();
            mWaveIn = null;
        }
    }
}
