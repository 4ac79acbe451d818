/*
 * Unit tests for the helpers that automation steps use: block matching, copying steps to and from
 * JSON, OCR text search, parameter parsing, the download cache and the comment-speech download.
 * Each test builds its input in memory or in a temporary folder. The speech test swaps the network
 * for FakeVoiceService, which answers the POST with download metadata and the following GET with
 * the audio bytes.
 */
using Xunit;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;
using ObsaRix.BLL;
using ObsaRixWebsite.Model;
using RectangleF = System.Drawing.RectangleF;

namespace ObsaRix.Tests;

/// <summary>The rules the automation steps rest on.</summary>
public class AutomationRulesTests
{
    static ActionStepsModel S(string type, string json = "") => new() { as_type = type, as_user_params = json };

    [Fact]
    public void BlockStructureMatchesNestedBlocks()
    {
        // Indices: Loop 0, MatchesScreenKeyword 1, Delay 2, End 3, End 4. The inner block ends at
        // 3, the outer at 4, and End 4 leads back to the Loop at 0.
        List<ActionStepsModel> steps = [S(Step.Loop), S(Step.MatchesScreenKeyword), S(Step.Delay), S(Step.End), S(Step.End)];
        Assert.True(AutomationBlockStructure.TryFindMatchingEnd(steps, 0, out var outerEnd));
        Assert.True(AutomationBlockStructure.TryFindMatchingEnd(steps, 1, out var innerEnd));
        Assert.True(AutomationBlockStructure.TryFindMatchingStart(steps, 4, out var outerStart));
        Assert.Equal((4, 3, 0), (outerEnd, innerEnd, outerStart));
        Assert.False(AutomationBlockStructure.TryFindMatchingEnd([S(Step.Loop), S(Step.Delay)], 0, out _));
        Assert.False(AutomationBlockStructure.TryFindMatchingStart([S(Step.Delay), S(Step.End)], 1, out _));
    }

    [Fact]
    public void StepEditingCopiesAndReadsBackAndRefusesHalfBlocksAndOtherVersions()
    {
        List<ActionStepsModel> steps = [S(Step.Loop, "{\"LoopCount\":2}"), S(Step.Delay, "{\"DelayMs\":1}"), S(Step.End)];
        // The indices are given out of order, yet reading back yields the steps in their list
        // order.
        var json = AutomationStepEditing.CopyToJson(steps, [2, 0, 1]);
        var read = AutomationStepEditing.ReadFromJson(json);
        Assert.Equal(steps.Select(s => (s.as_type, s.as_user_params)), read.Select(s => (s.as_type, s.as_user_params)));
        // Copying only [0, 1] would leave the Loop without its End, so the copy is refused.
        Assert.Throws<InvalidOperationException>(() => AutomationStepEditing.CopyToJson(steps, [0, 1]));
        // The copied JSON carries "version":1; the same JSON marked version 2 is refused.
        Assert.Throws<InvalidOperationException>(() => AutomationStepEditing.ReadFromJson(json.Replace("\"version\":1", "\"version\":2")));
    }

    [Fact]
    public void OcrMatcherFindsWordRunsAndSelectsTheOccurrence()
    {
        static AutomationOcrLine Line(float top, params string[] words) => new()
        {
            Words = words.Select((w, i) => new AutomationOcrWord { Text = w, Bounds = new RectangleF(i * 50, top, 40, 20) }).ToArray()
        };
        // The second line writes "save" in full-width letters and "as" in lower case, yet both
        // lines count as matches for "save as".
        var lines = new[] { Line(0, "Save", "As"), Line(100, "ｓａｖｅ", "as", "x") };
        var matches = AutomationOcrTextMatcher.Find(lines, "save as");
        Assert.Equal(2, matches.Count);
        // Occurrences count from 1, so occurrence 2 is the match on the line at top 100; 0 and 3
        // fall outside the two matches and throw.
        Assert.Equal(100, AutomationOcrTextMatcher.SelectOccurrence(matches, 2)!.Value.Top);
        Assert.Throws<InvalidOperationException>(() => AutomationOcrTextMatcher.SelectOccurrence(matches, 0));
        Assert.Throws<InvalidOperationException>(() => AutomationOcrTextMatcher.SelectOccurrence(matches, 3));
    }

    [Fact]
    public void ColorWaitAndWebpageRefuseBadParameters()
    {
        // A y given as the string "2" is accepted and the colour comes back in upper case; a
        // colour name and a timeout of 0 are refused.
        Assert.Equal("#FF0800", AutomationColorWait.Parse("{\"x\":1,\"y\":\"2\",\"color\":\"#ff0800\",\"waitTimeoutSeconds\":5}").Color);
        Assert.Throws<InvalidOperationException>(() => AutomationColorWait.Parse("{\"x\":1,\"y\":2,\"color\":\"red\",\"waitTimeoutSeconds\":5}"));
        Assert.Throws<InvalidOperationException>(() => AutomationColorWait.Parse("{\"x\":1,\"y\":2,\"color\":\"#000000\",\"waitTimeoutSeconds\":0}"));
        Assert.Equal("https://example.com/", AutomationWebpage.Parse("{\"url\":\"example.com\"}").Url.AbsoluteUri);
        Assert.Throws<InvalidOperationException>(() => AutomationWebpage.Parse("{\"url\":\"ftp://example.com\"}"));
        Assert.Throws<InvalidOperationException>(() => AutomationWebpage.Parse("{\"url\":\"https://user:pw@example.com\"}"));
        Assert.Throws<InvalidOperationException>(() => AutomationWebpage.Parse("{\"url\":\"example.com\",\"waitForElement\":true}"));
    }

    [Fact]
    public async Task DownloadCacheDownloadsOnceThenServesTheCacheAndRejectsAnEmptyDownload()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        var downloads = 0;
        // The downloader counts its calls and writes three bytes. The second request for the same
        // text and kind returns the same path with the count still 1. A download that writes an
        // empty file makes the call throw.
        Func<string, CancellationToken, Task> downloader = (path, token) => { downloads++; return File.WriteAllBytesAsync(path, [1, 2, 3], token); };
        var first = await DownloadCache.GetOrDownloadAsync(directory, "你好", "voice", downloader, CancellationToken.None);
        var second = await DownloadCache.GetOrDownloadAsync(directory, "你好", "voice", downloader, CancellationToken.None);
        Assert.Equal((first, 1), (second, downloads));
        Assert.Equal([1, 2, 3], File.ReadAllBytes(first));
        await Assert.ThrowsAsync<InvalidOperationException>(() => DownloadCache.GetOrDownloadAsync(directory, "空", "voice",
            (path, token) => File.WriteAllBytesAsync(path, [], token), CancellationToken.None));
    }

    /// <summary>
    /// A POST answers with status, source_url, size and SHA-256 in JSON and keeps the posted body;
    /// any other request, here the GET of source_url, answers with the audio bytes.
    /// </summary>
    sealed class FakeVoiceService(byte[] audio, string sha256) : HttpMessageHandler
    {
        public string? Body;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Method == HttpMethod.Post)
            {
                Body = await request.Content!.ReadAsStringAsync(cancellationToken);
            }
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = request.Method == HttpMethod.Post
                    ? new StringContent(JsonConvert.SerializeObject(new { status_code = ApiStatusCode.Status_Success, data = new { source_url = "https://localhost/voice/a.mp3", complementary_size = audio.Length.ToString(), complementary_sha256 = sha256 } }))
                    : new ByteArrayContent(audio)
            };
        }
    }

    [Fact]
    public async Task CommentSpeechAcceptsAMatchingChecksumAndRefusesAnother()
    {
        byte[] audio = [9, 8, 7, 6];
        var output = Path.Combine(Directory.CreateTempSubdirectory().FullName, "voice.mp3");
        var service = new FakeVoiceService(audio, Convert.ToHexString(SHA256.HashData(audio)));
        using var good = new HttpClient(service);
        // The checksum matches the audio, so the file is written with exactly those bytes and the
        // posted body carries text, speaker and ui_token.
        await AutomationCommentSpeech.RequestSpeechAudioAsync(good, "你好", AutomationCommentSpeech.DefaultSpeaker, "token", output, CancellationToken.None);
        Assert.Equal(audio, File.ReadAllBytes(output));
        var sent = Newtonsoft.Json.Linq.JObject.Parse(service.Body!);
        Assert.Equal(("你好", AutomationCommentSpeech.DefaultSpeaker, "token"), ((string)sent["text"]!, (string)sent["speaker"]!, (string)sent["ui_token"]!));

        File.Delete(output);
        // Sixty-four zeros as the expected SHA-256 do not match the audio's hash, so the call
        // throws with the integrity message and leaves no output file.
        using var bad = new HttpClient(new FakeVoiceService(audio, new string('0', 64)));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            AutomationCommentSpeech.RequestSpeechAudioAsync(bad, "你好", AutomationCommentSpeech.DefaultSpeaker, "token", output, CancellationToken.None));
        Assert.Equal("评论朗读资源完整性校验失败", error.Message);
        Assert.False(File.Exists(output));
    }
}
