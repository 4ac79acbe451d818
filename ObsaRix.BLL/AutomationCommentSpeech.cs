/*
 * Validates comment text, turns a stored voice name into an installed voice ID, and produces a
 * local audio file for each text and voice pair, which can then be played. PrepareTaskAsync reads
 * the comment settings of each action step and passes each distinct request to EnsureAudioAsync.
 * EnsureAudioAsync hands DownloadCache a callback. The callback reads the login token from the
 * local database and calls RequestSpeechAudioAsync. That method asks the voice service for a
 * download link, fetches the audio, checks it with ValidateAudioChecksum and writes it to the
 * given path. SpeakAndWait blocks on that chain and then plays the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRix.BLL
{
    /// <summary>
    /// 提供评论朗读的校验、语音缓存与播放。
    /// </summary>
    public static class AutomationCommentSpeech
    {
        /// <summary>默认音色 ID。</summary>
        public const string DefaultSpeaker = "zh_female_xiaohe_uranus_bigtts";

        /// <summary>评论文本的最大长度。</summary>
        public const int MaximumTextLength = 100;

        /// <summary>
        /// One client is shared by every request in this class, so connections are reused across
        /// downloads.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = CreateHttpClient();

        private static HttpClient CreateHttpClient()
        {
            // Redirects are not followed. A 3xx reply to the POST is treated as a failed status,
            // and a 3xx reply to the download fails EnsureSuccessStatusCode.
            return new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            {
                // The whole-client timeout is also 120 seconds, matching the linked timeout in
                // EnsureAudioAsync. Buffered bodies are capped at 5 × 1024 × 1024 = 5,242,880
                // bytes.
                Timeout = TimeSpan.FromSeconds(120),
                MaxResponseContentBufferSize = 5 * 1024 * 1024L
            };
        }

        /// <summary>
        /// 校验评论文本。长度校验不受“朗读前”开关影响，开启朗读时禁止空白文本。
        /// </summary>
        public static void Validate(string text, bool speakEnabled)
        {
            // The length check runs first, so text must not be null. For example, 101 characters
            // always throws, while an empty string passes when speakEnabled is false.
            if (text.Length > MaximumTextLength)
            {
                throw new InvalidOperationException("评论最多支持100字");
            }
            if (speakEnabled && string.IsNullOrWhiteSpace(text))
            {
                throw new InvalidOperationException("朗读评论内容不能为空");
            }
        }

        /// <summary>
        /// 将本地记录的音色名称解析为已安装本地音频包的实际模型 ID。
        /// </summary>
        public static string ResolveSpeaker(string speaker)
        {
            // A blank name falls back to the default ID without checking the installed voice list.
            if (string.IsNullOrWhiteSpace(speaker))
            {
                return DefaultSpeaker;
            }
            // The trimmed input may match either the voice ID or the display name, and the first
            // matching entry wins.
            var voiceType = DoubaoVoiceData.GetVoiceList().FirstOrDefault(a => a.voice_type == speaker.Trim() || a.name == speaker.Trim())?.voice_type;
            if (voiceType == null)
            {
                throw new InvalidOperationException("音色语音尚未安装");
            }
            return voiceType;
        }

        /// <summary>
        /// 批处理入口：仅准备评论状态为已开启的动作步骤朗读音频。
        /// </summary>
        public static async Task PrepareTaskAsync(IEnumerable<ActionStepsModel> steps, Action<string> log, CancellationToken cancellationToken = default)
        {
            var requests = new List<(string Text, string Speaker)>();
            // Each remaining step must hold valid JSON, since JObject.Parse throws on bad input
            // and aborts the whole batch.
            foreach (var step in steps.Where(a => !string.IsNullOrWhiteSpace(a.as_user_params)))
            {
                if (string.IsNullOrWhiteSpace(step.as_user_params))
                {
                    continue;
                }
                var parameters = JObject.Parse(step.as_user_params);
                var text = parameters["aup-start-notice-content"]?.ToString() ?? string.Empty;
                // Only a real JSON boolean true enables speech. A string such as "true" is
                // ignored.
                if (parameters["aup-start-notice-enable"]?.Type == JTokenType.Boolean &&
                    parameters["aup-start-notice-enable"].Value<bool>())
                {
                    // Blank text or an uninstalled voice throws here, before any download starts.
                    Validate(text, true);
                    requests.Add((text, ResolveSpeaker(parameters["aup-notice-speaker"]?.ToString() ?? string.Empty)));
                }
            }
            var index = 0;
            // Tuple equality compares text and voice ordinally, so identical requests download
            // once. Texts differing only by surrounding spaces stay separate entries.
            var distinctRequests = requests.Distinct().ToArray();
            foreach (var request in distinctRequests)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The pre-increment numbers progress from 1, so three requests log 1/3, 2/3 and
                // 3/3.
                log?.Invoke($"正在缓存评论语音 {++index}/{distinctRequests.Length}");
                await EnsureAudioAsync(request.Text, request.Speaker, log, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 根据文本与音色确定本地缓存文件；第一次为当前设置生成音频，之后直接复用本地缓存。
        /// </summary>
        public static async Task<string> EnsureAudioAsync(string text, string speaker, Action<string> log, CancellationToken cancellationToken = default)
        {
            // This is a public entry point, so it checks and resolves the voice again even when
            // called from PrepareTaskAsync.
            Validate(text, true);
            var resolvedSpeaker = ResolveSpeaker(speaker);
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fried Chicken Assistant", "comment_speech_cache");
            try
            {
                return await DownloadCache.GetOrDownloadAsync(directory, text, resolvedSpeaker, async (outputPath, downloadToken) =>
                {
                    // The database path is relative to the application folder, not to the cache
                    // folder.
                    var databasePath = Path.Combine(AppContext.BaseDirectory, "Website", "ObsaRix.db");
                    if (!File.Exists(databasePath))
                    {
                        throw new InvalidOperationException("本地数据库不存在");
                    }
                    var uiToken = new SystemInfoBLL(new DataHelper20251029(databasePath)).GetTop1Model()?.si_ui_token?.Trim() ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(uiToken))
                    {
                        throw new InvalidOperationException("未获取到登录凭据，请先登录");
                    }
                    log?.Invoke("正在生成" + DoubaoVoiceData.GetVoice(resolvedSpeaker).name + "评论语音");
                    // The linked source cancels on the caller's token or after 120 seconds,
                    // whichever comes first.
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(downloadToken);
                    timeout.CancelAfter(TimeSpan.FromSeconds(120));
                    await RequestSpeechAudioAsync(SharedHttpClient, text.Trim(), resolvedSpeaker, uiToken, outputPath, timeout.Token).ConfigureAwait(false);
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                throw new InvalidOperationException("查询评论语音认证信息超时，请重试");
            }
            catch (HttpRequestException)
            {
                throw new InvalidOperationException("查询评论语音认证信息失败：本机无法连接语音服务，请检查网络后重试");
            }
        }

        /// <summary>
        /// 使用云端返回的临时链接下载语音，并校验大小和 SHA256。
        /// </summary>
        internal static async Task RequestSpeechAudioAsync(HttpClient client, string text, string voice, string token, string outputPath, CancellationToken cancellationToken)
        {
            // A new GUID per call is sent as "version". The token travels both in the body and as
            // a Bearer header.
            var request = new JObject {
                ["version"] = Guid.NewGuid().ToString(),
                ["text"] = text,
                ["speaker"] = voice,
                ["ui_token"] = token,
                ["scene"] = "py_comment"
            };
            // The host can be overridden through the OBSARIX_API_HOST environment variable.
            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, (Environment.GetEnvironmentVariable("OBSARIX_API_HOST") ?? "https://apps.voice-api.example") + "/Api/IndexApi/getVoiceSources");
            httpRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            httpRequest.Content = new StringContent(request.ToString(), System.Text.Encoding.UTF8, "application/json");
            using var response = await client.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            JObject json;
            try { json = JObject.Parse(content); }
            catch (JsonException) { throw new InvalidOperationException("语音认证响应异常"); }
            var status = ReadFirstValue(json, new[] { "status_code", "statusCode" });
            // The && binds before the ||. A non-2xx reply always fails, and a 2xx reply fails only
            // when a status field is present and differs from the success code.
            if (!response.IsSuccessStatusCode || !string.IsNullOrWhiteSpace(status) && status != ApiStatusCode.Status_Success)
            {
                var message = ReadFirstValue(json, new[] { "message", "msg" });
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(message) ? "语音认证失败" : message);
            }
            var data = json.GetValue("data", StringComparison.OrdinalIgnoreCase) ?? json.GetValue("Data", StringComparison.OrdinalIgnoreCase);
            // If "data" is missing or not an object, source is null and the URL read below is
            // empty, so TryCreate fails.
            var source = data as JObject;
            // Only absolute https links are accepted.
            if (!Uri.TryCreate(ReadFirstValue(source, new[] { "source_url", "sourceUrl" }), UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new InvalidOperationException("语音认证返回了非法下载地址");
            }
            using var downloadResponse = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            downloadResponse.EnsureSuccessStatusCode();
            var bytes = await downloadResponse.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            ValidateAudioChecksum(bytes, ReadFirstValue(source, new[] { "complementary_size" }), ReadFirstValue(source, new[] { "complementary_sha256" }));
            // The file is written only after the checksum passes, so a rejected payload never
            // reaches outputPath.
            await File.WriteAllBytesAsync(outputPath, bytes, cancellationToken).ConfigureAwait(false);
        }

        internal static void ValidateAudioChecksum(byte[] data, string expectedSizeText, string expectedHash)
        {
            // An empty body always fails. The size is compared only when it parses to a value
            // above zero. For example, "2048" against 2000 bytes fails, while "0" or "abc" skips
            // the check.
            if (data.Length == 0 || long.TryParse(expectedSizeText, out var expectedSize) && expectedSize > 0 && expectedSize != data.Length)
            {
                throw new InvalidOperationException("评论朗读资源大小校验失败");
            }
            // Convert.ToHexString gives uppercase hex, so the comparison ignores case. A blank
            // expected hash skips this check.
            if (!string.IsNullOrWhiteSpace(expectedHash) && !string.Equals(Convert.ToHexString(SHA256.HashData(data)), expectedHash, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("评论朗读资源完整性校验失败");
            }
        }

        /// <summary>
        /// Tries each name in order, case-insensitively, and returns an empty string when source is
        /// null or no name matches.
        /// </summary>
        private static string ReadFirstValue(JObject source, string[] names)
        {
            foreach (var name in names)
            {
                var value = source?.GetValue(name, StringComparison.OrdinalIgnoreCase);
                if (value != null)
                {
                    return value.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 播放已完整缓存的评论语音。
        /// </summary>
        public static void SpeakAndWait(string text, string speaker, Action<string> log, CancellationToken cancellationToken = default)
        {
            // This blocks the calling thread until the audio file exists.
            var path = EnsureAudioAsync(text, speaker, log, cancellationToken).GetAwaiter().GetResult();
            cancellationToken.ThrowIfCancellationRequested();
            // The same 800 appears in the log text and in the player call, so change both
            // together.
            log?.Invoke($"朗读评论{800}毫秒后再读");
            CaptureHelpers.PlayAudioAndWait(path, log, cancellationToken, 800);
        }
    }
}
