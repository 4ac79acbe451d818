// Stand-in for the Vosk offline speech recognition package (namespace Vosk: Model, VoskRecognizer),
// which is not served here. It keeps the members VoiceCommandService calls and recognises nothing:
// every result is an empty text.
using System;
using System.IO;

namespace Vosk
{
    /// <summary>
    /// 语音模型（替身：只检查模型目录存在）
    /// </summary>
    public class Model : IDisposable
    {
        public Model(string modelPath)
        {
            if (!Directory.Exists(modelPath))
            {
                throw new IOException("Failed to create a model: " + modelPath);
            }
        }

        public void Dispose() { }
    }

    /// <summary>
    /// 识别器（替身：不识别任何内容）
    /// </summary>
    public class VoskRecognizer : IDisposable
    {
        public VoskRecognizer(Model model, float sampleRate) { }

        /// <summary>
        /// 送入音频，返回是否得到完整一句（替身始终为 false）
        /// </summary>
        public bool AcceptWaveform(byte[] data, int len) => false;

        /// <summary>
        /// 完整一句的结果 JSON
        /// </summary>
        public string Result() => "{\"text\" : \"\"}";

        public void Dispose() { }
    }
}
