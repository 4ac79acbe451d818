/*
 * Tags images that have no tags by running an ONNX image classifier and saving the top-scoring
 * labels. SetWaitSetTagsPicAsync checks that both the model and label files exist, then opens one
 * inference session through LoadSession. For each untagged image from FileBLL, it resizes the
 * image to 224x224, normalizes it into a tensor, runs the model and saves the three best labels as
 * comma-joined text. The whole batch runs on a worker thread, and a failure on one image is logged
 * without stopping the rest.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using SkiaSharp;

namespace ObsaRixWebsite.Utils
{
    /// <summary>
    /// 图片打标签：用程序目录 Model\ 下的 ONNX 图像分类模型给没有标签的图片打标签
    /// </summary>
    public class ImageRecognitionService
    {
        /// <summary>
        /// 模型文件（输入 1x3x224x224，输出每个标签一个分数）
        /// </summary>
        private static readonly string ModelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model", "image_tags.onnx");
        /// <summary>
        /// 标签文件（每行一个标签，顺序与模型输出一致）
        /// </summary>
        private static readonly string LabelsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model", "image_tags.txt");
        private const int InputSize = 224;
        /// <summary>
        /// The number of highest-scoring labels saved per image. Fewer are saved if the label file
        /// has fewer lines than this.
        /// </summary>
        private const int TagCount = 3;
        private readonly string mWebSitePath;
        private readonly FileBLL mFileBLL;

        public ImageRecognitionService(string webSitePath)
        {
            mWebSitePath = webSitePath;
            // Creates its own data helper on ObsaRix.db in the web site folder.
            mFileBLL = new FileBLL(new DataHelper20251029(Path.Combine(webSitePath, "ObsaRix.db")));
        }

        /// <summary>
        /// 给没有标签的图片打标签（没有模型文件或模型无法加载时只记日志）
        /// </summary>
        public async Task SetWaitSetTagsPicAsync()
        {
            if (!File.Exists(ModelPath) || !File.Exists(LabelsPath))
            {
                LogUtils.LogInfo("未找到图片标签模型 " + ModelPath + "，跳过图片打标签", LogType.Debug);
                return;
            }
            await Task.Run(() =>
            {
                // The i-th line names the i-th model output, and blank lines still take up a
                // position.
                string[] labels = File.ReadAllLines(LabelsPath);
                // A using declaration on a null value is allowed in C# and simply disposes
                // nothing.
                using var session = LoadSession();
                if (session == null)
                {
                    return;
                }
                // Only the model's first input is fed, so a model with several inputs gets this
                // one alone.
                string inputName = session.InputMetadata.Keys.First();
                foreach (var file in mFileBLL.GetNoTagsPics())
                {
                    try
                    {
                        string fullPath = Path.Combine(mWebSitePath, "wwwroot", "uploads") + (file.f_route + file.f_files_rel_name).Replace('/', Path.DirectorySeparatorChar);
                        using var bitmap = SKBitmap.Decode(fullPath) ?? throw new InvalidDataException("无法解码图片");
                        // The image is stretched to a square without keeping its aspect ratio.
                        using var resized = bitmap.Resize(new SKImageInfo(InputSize, InputSize), new SKSamplingOptions(SKFilterMode.Linear));
                        // The layout is batch, channel, row, column, so each colour plane is
                        // stored separately.
                        var input = new DenseTensor<float>(new[] { 1, 3, InputSize, InputSize });
                        for (int y = 0; y < InputSize; y++)
                        {
                            for (int x = 0; x < InputSize; x++)
                            {
                                SKColor pixel = resized.GetPixel(x, y);
                                // Each channel is scaled to 0–1, shifted by the ImageNet mean and
                                // divided by its standard deviation. For example, red 255 gives (1
                                // − 0.485)/0.229 ≈ 2.249 and red 0 gives ≈ −2.118.
                                input[0, 0, y, x] = (pixel.Red / 255f - 0.485f) / 0.229f;
                                input[0, 1, y, x] = (pixel.Green / 255f - 0.456f) / 0.224f;
                                input[0, 2, y, x] = (pixel.Blue / 255f - 0.406f) / 0.225f;
                            }
                        }
                        using var results = session.Run(new[] { NamedOnnxValue.CreateFromTensor(inputName, input) });
                        // Only the first output is read, then flattened, so it must list one score
                        // per label.
                        float[] scores = results.First().AsEnumerable<float>().ToArray();
                        // Scores without a matching label are dropped, and the top three are kept
                        // in descending order. For example, scores [0.1, 0.7, 0.3, 0.9] with
                        // labels a, b, c, d give "d,b,c".
                        var tags = scores.Select((score, index) => (score, index))
                            .Where(a => a.index < labels.Length)
                            .OrderByDescending(a => a.score)
                            .Take(TagCount)
                            .Select(a => labels[a.index].Trim());
                        // If f_id does not parse as an integer, Convert throws and the image is
                        // logged as failed, while the loop goes on.
                        mFileBLL.SetTags(Convert.ToInt32(file.f_id), string.Join(",", tags));
                    }
                    catch (Exception ex)
                    {
                        LogUtils.LogInfo($"图片 {file.f_files_name} 打标签失败：{ex.Message}", LogType.LogErr);
                    }
                }
            });
        }

        /// <summary>
        /// 加载模型；ONNX 运行库无法加载（如缺少 VC++ 运行库）或模型文件损坏时记日志并返回 null
        /// </summary>
        private static InferenceSession? LoadSession()
        {
            try
            {
                // Building the session loads the native ONNX runtime and parses the model, so
                // failures of either kind surface here.
                return new InferenceSession(ModelPath);
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("图片标签模型无法加载，跳过图片打标签：" + ex.Message, LogType.LogErr);
                return null;
            }
        }
    }
}
