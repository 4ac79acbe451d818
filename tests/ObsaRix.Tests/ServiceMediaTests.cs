/*
 * Media-service tests that each build a throwaway website directory with ObsaRix.db created from
 * SystemData's table SQL. Against that site they drive video transcoding, image tagging and
 * thumbnail creation. Test videos are produced by running ffmpeg, so the tool must be reachable,
 * and MakeClip fails the test on a non-zero exit. The transcoding facts seed a flagged AVI row and
 * a SystemInfo row whose si_wait_convert_video is 1. After the service runs they check the File
 * row, the ConvertVideo folder and that flag for three cases: success, cancellation and an ffmpeg
 * that cannot start.
 */
using System.Diagnostics;
using ObsaRix.Data;
using ObsaRix.Service;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;
using SkiaSharp;
using Xunit;

namespace ObsaRix.Tests;

public class ServiceMediaTests
{
    /// <summary>
    /// 临时网站目录，内含按建表语句建好的 ObsaRix.db
    /// </summary>
    internal static (string dir, DataHelper20251029 db) NewWebsite(string? dir = null)
    {
        // A caller-supplied dir is reused, as ServiceTests does with the program's Website folder;
        // otherwise a unique temp folder is made. Blank schema pieces are skipped, as in
        // SystemDataTests.NewDatabase.
        dir ??= Path.Combine(Path.GetTempPath(), "obsarix_site_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var db = new DataHelper20251029(Path.Combine(dir, "ObsaRix.db"));
        foreach (var sql in SystemData.GetCreateTableSql().Where(p => !string.IsNullOrWhiteSpace(p)))
        {
            db.ExecuteNonQuery(sql);
        }
        return (dir, db);
    }

    /// <summary>
    /// 用 ffmpeg 生成测试视频
    /// </summary>
    internal static void MakeClip(string path, int seconds, string size)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // lavfi testsrc generates a synthetic pattern of the given duration and size at 25 fps,
        // encoded as MPEG-4; -y overwrites an existing file, and the quotes allow spaces in the
        // path.
        using var ffmpeg = Process.Start("ffmpeg", $"-v error -y -f lavfi -i testsrc=duration={seconds}:size={size}:rate=25 -c:v mpeg4 -q:v 10 \"{path}\"")!;
        ffmpeg.WaitForExit();
        Assert.Equal(0, ffmpeg.ExitCode);
    }

    /// <summary>
    /// 网站里放一个待转换的视频（uploads/视频/clip.avi），返回其 f_id
    /// </summary>
    private static long AddWaitingVideo(string dir, DataHelper20251029 db, int seconds, string size)
    {
        // The clip's folder under uploads matches the row's f_route /视频/. The returned max(f_id)
        // is the row just inserted.
        MakeClip(Path.Combine(dir, "wwwroot", "uploads", "视频", "clip.avi"), seconds, size);
        db.ExecuteNonQuery("insert into SystemInfo (si_version,si_wait_convert_video) values ('3.09',1)");
        db.ExecuteNonQuery("insert into File (f_files_name,f_files_rel_name,f_files_img,f_files_size,f_type,f_route,f_upload_time,f_file_extensions,f_conver_to_mp4) values ('clip.avi','clip.avi','',1,'avi','/视频/','2025-01-01','.avi',1)");
        return (long)db.ExecuteScalar("select max(f_id) from File")!;
    }

    [Fact]
    public async Task Flagged_video_of_odd_size_is_converted_to_mp4_and_unflagged()
    {
        var (dir, db) = NewWebsite();
        // 161x121 is odd in both dimensions. The run must still write
        // /uploads/ConvertVideo/{id}_clip.mp4, clear the row flag and the system flag, and end its
        // progress reports at 100.
        long id = AddWaitingVideo(dir, db, 1, "161x121");
        var reports = new List<double>();

        await new VideoTranscodingService(dir).GetWaitConvertVideoAsync((progress, message) => reports.Add(progress));

        var file = db.Query<FileModel>("select * from File where f_id=@p0", id).Single();
        Assert.Equal($"/uploads/ConvertVideo/{id}_clip.mp4", file.f_mp4_file);
        Assert.Equal("0", file.f_conver_to_mp4);
        Assert.True(new FileInfo(Path.Combine(dir, "wwwroot", "uploads", "ConvertVideo", $"{id}_clip.mp4")).Length > 0);
        Assert.Equal(0L, db.ExecuteScalar("select si_wait_convert_video from SystemInfo"));
        Assert.Equal(100, reports.Last());
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task CancelConverting_stops_the_running_conversion_and_keeps_the_flag()
    {
        var (dir, db) = NewWebsite();
        // A 40-second 720p clip keeps ffmpeg busy long enough for a cancel issued on the first
        // progress report to stop it mid-run. The row keeps its flag and gets no mp4 path, no
        // output is left in ConvertVideo, and the system flag stays 1.
        long id = AddWaitingVideo(dir, db, 40, "1280x720");
        var service = new VideoTranscodingService(dir);

        await service.GetWaitConvertVideoAsync((progress, message) => service.CancelConverting());

        var file = db.Query<FileModel>("select * from File where f_id=@p0", id).Single();
        Assert.Equal("", file.f_mp4_file);
        Assert.Equal("1", file.f_conver_to_mp4);
        Assert.Empty(Directory.GetFiles(Path.Combine(dir, "wwwroot", "uploads", "ConvertVideo")));
        Assert.Equal(1L, db.ExecuteScalar("select si_wait_convert_video from SystemInfo"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task A_video_is_unflagged_as_failed_when_ffmpeg_cannot_start()
    {
        var (dir, db) = NewWebsite();
        long id = AddWaitingVideo(dir, db, 1, "160x120");
        // 程序目录 Exe\ffmpeg.exe 优先于 PATH：放一个不可执行的文件
        string exe = Path.Combine(AppContext.BaseDirectory, "Exe", "ffmpeg.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(exe)!);
        File.WriteAllText(exe, "not a program");
        try
        {
            await new VideoTranscodingService(dir).GetWaitConvertVideoAsync((progress, message) => { });
        }
        finally
        {
            // Deleted in finally so later tests find the working ffmpeg again.
            File.Delete(exe);
        }

        // Unlike cancellation, a start failure unflags the row with no mp4 path and drops the
        // system flag to 0.
        var file = db.Query<FileModel>("select * from File where f_id=@p0", id).Single();
        Assert.Equal("", file.f_mp4_file);
        Assert.Equal("0", file.f_conver_to_mp4);
        Assert.Equal(0L, db.ExecuteScalar("select si_wait_convert_video from SystemInfo"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task A_tag_model_that_cannot_load_is_skipped_without_stopping_the_media_pass()
    {
        var (dir, _) = NewWebsite();
        string model = Path.Combine(AppContext.BaseDirectory, "Model");
        Directory.CreateDirectory(model);
        // A corrupt model file and a one-line label list sit in the program's Model folder; the
        // fact passes only if SetWaitSetTagsPicAsync completes without throwing.
        File.WriteAllText(Path.Combine(model, "image_tags.onnx"), "damaged");
        File.WriteAllText(Path.Combine(model, "image_tags.txt"), "cat");
        try
        {
            await new ImageRecognitionService(dir).SetWaitSetTagsPicAsync();
        }
        finally
        {
            Directory.Delete(model, true);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task Thumbnails_are_made_for_an_image_and_a_video_but_not_for_other_files()
    {
        var (dir, _) = NewWebsite();
        string uploads = Path.Combine(dir, "wwwroot", "uploads");
        string image = Path.Combine(uploads, "a.png");
        Directory.CreateDirectory(uploads);
        // An 800x600 solid-colour PNG serves as the image source; with the 640x480 clip and a text
        // file it covers both media kinds and a file of neither kind.
        using (var bitmap = new SKBitmap(800, 600))
        using (var stream = File.Create(image))
        {
            bitmap.Erase(SKColors.Orange);
            bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
        }
        string video = Path.Combine(uploads, "b.avi");
        MakeClip(video, 1, "640x480");
        string text = Path.Combine(uploads, "c.txt");
        File.WriteAllText(text, "x");

        foreach (var source in new[] { image, video })
        {
            string thumb = Path.Combine(uploads, "SmallPic", Path.GetFileNameWithoutExtension(source) + "_small.jpg");
            // On success the error is empty and the returned name is the site-relative
            // /uploads/SmallPic/ path; the decoded JPEG must be 300 pixels wide.
            var (fileName, error) = await FileUtil.GetFileImgAsync(dir, new FileModel(), source, thumb);
            Assert.Equal("", error);
            Assert.Equal("/uploads/SmallPic/" + Path.GetFileName(thumb), fileName);
            using var decoded = SKBitmap.Decode(thumb);
            Assert.Equal(300, decoded.Width);
        }
        // For the text file no thumbnail name is returned and the error text is non-empty.
        var (noName, noError) = await FileUtil.GetFileImgAsync(dir, new FileModel(), text, Path.Combine(uploads, "SmallPic", "c_small.jpg"));
        Assert.Equal("", noName);
        Assert.NotEqual("", noError);
        Directory.Delete(dir, true);
    }
}
