/*
 * Tests the data-access layer against a fresh SQLite file from SystemDataTests.NewDatabase. Each
 * fact gets its own database, so no rows carry over between facts. A fact seeds rows through a BLL
 * or raw SQL, calls the BLL method under test, then checks the outcome with ExecuteScalar queries
 * straight against the tables. The facts cover adding a column, the script run queue, token
 * storage, thumbnail and video-conversion flags, key/value guard rows, chained website inserts,
 * admin login, folder rename and free-port lookup.
 */
using System.Net;
using System.Net.Sockets;
using ObsaRix.Utils;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.Model;
using Xunit;

namespace ObsaRix.Tests;

public class DataLayerTests
{
    /// <summary>
    /// Inserts a visible script (s_show "1") with an empty JSON array body and a fixed timestamp,
    /// so callers only vary the name and voice keyword; the voice keyword fact relies on the second
    /// insert getting id 2.
    /// </summary>
    private static void AddScript(ScriptsBLL bll, string name, string voiceKw)
    {
        bll.Insert(new ScriptsModel { s_name = name, s_script = "[]", s_voice_kw = voiceKw, s_show = "1", s_addtime = "2025-01-01 00:00:00" });
    }

    private static void AddFile(ObsaRixWebsite.DAL.DataHelper20251029 db, string name, string ext, string img)
    {
        db.ExecuteNonQuery("insert into File (f_files_name,f_files_rel_name,f_files_img,f_files_size,f_type,f_upload_time,f_file_extensions) values (@p0,@p0,@p1,1,'file','2025-01-01',@p2)", name, img, ext);
    }

    [Fact]
    public void AddColumn_adds_a_missing_column_only_once()
    {
        var db = SystemDataTests.NewDatabase();
        var first = db.AddColumn("Scripts", "s_extra", "int", "0");
        var second = db.AddColumn("Scripts", "s_extra", "int", "0");
        Assert.NotEqual(first, second);
        Assert.Equal(1L, db.ExecuteScalar("select count(*) from pragma_table_info('Scripts') where name='s_extra'"));
    }

    [Fact]
    public void Script_queue_runs_the_oldest_waiting_script_until_its_result_is_stored()
    {
        var db = SystemDataTests.NewDatabase();
        var bll = new ScriptsBLL(db);
        // An empty Scripts table yields null rather than throwing.
        Assert.Null(bll.GetWaitRunModel());
        AddScript(bll, "a", "打开音乐");
        AddScript(bll, "b", "打开音乐");
        AddScript(bll, "c", "关机");

        // Two scripts share the first keyword and the third uses another, so flagging by the first
        // keyword must touch exactly 2 rows.
        Assert.Equal(2, bll.SetWaitRunByVoiceKw("打开音乐"));
        // The oldest waiting script comes first ("a" was inserted before "b"); storing its result
        // removes it from the queue, so the next call yields "b" and s_result holds "ok".
        var first = bll.GetWaitRunModel()!;
        Assert.Equal("a", first.s_name);
        bll.SetRunResult(Convert.ToInt32(first.s_id), "ok");
        Assert.Equal("b", bll.GetWaitRunModel()!.s_name);
        Assert.Equal("ok", db.ExecuteScalar("select s_result from Scripts where s_name='a'"));
    }

    [Fact]
    public void Voice_keyword_flags_linked_scripts_and_unknown_keyword_flags_none()
    {
        var db = SystemDataTests.NewDatabase();
        var bll = new ScriptsBLL(db);
        AddScript(bll, "a", "");
        AddScript(bll, "b", "");
        // Both scripts have an empty s_voice_kw, so the only way the keyword can match is this
        // VoiceScripts row pointing at script id 2 ("b").
        db.ExecuteNonQuery("insert into VoiceScripts (vs_kw,vs_script_id,vs_addtime) values ('下班',2,'2025-01-01')");

        // An unknown keyword flags 0 rows, and the linked keyword flags only the one linked
        // script.
        Assert.Equal(0, bll.SetWaitRunByVoiceKw("没有这个词"));
        Assert.Equal(1, bll.SetWaitRunByVoiceKw("下班"));
        Assert.Equal("b", bll.GetWaitRunModel()!.s_name);
    }

    [Fact]
    public void Sign_out_clears_the_token_and_update_keeps_it()
    {
        var db = SystemDataTests.NewDatabase();
        var bll = new SystemInfoBLL(db);
        bll.Insert(new SystemInfoModel { si_version = "" });
        bll.UpdateTokenAndVipInfo("13800000000", "tok", "2025-01-01 00:00:00", "2026-01-01 00:00:00", "");
        // A general Update carrying only the version must leave the token set by
        // UpdateTokenAndVipInfo in place while still changing si_version.
        bll.Update(new SystemInfoModel { si_version = "3.09" });
        Assert.Equal("tok", bll.GetTop1Model()!.si_ui_token);
        Assert.Equal("3.09", bll.GetVersion()!.si_version);

        // Passing empty strings is how sign-out is modelled, and it must blank the stored token.
        bll.UpdateTokenAndVipInfo("", "", "", "", "");
        Assert.Equal("", bll.GetTop1Model()!.si_ui_token);
    }

    [Fact]
    public void Thumbnail_candidates_are_files_without_a_thumbnail()
    {
        var db = SystemDataTests.NewDatabase();
        var bll = new FileBLL(db);
        AddFile(db, "a.jpg", ".jpg", "");
        AddFile(db, "b.jpg", ".jpg", "");
        // Only rows with an empty f_files_img count as lacking a thumbnail, so c.jpg is never a
        // candidate.
        AddFile(db, "c.jpg", ".jpg", "/uploads/SmallPic/c_small.jpg");

        var files = bll.GetNoThumbnailFiles(20);
        // The candidates come back as a then b, and the argument caps the count, so a limit of 1
        // returns a single row.
        Assert.Equal(new[] { "a.jpg", "b.jpg" }, files.Select(f => f.f_files_name));
        Assert.Single(bll.GetNoThumbnailFiles(1));

        // RenameSmallPic reports 1 affected row, stores the picture text for that f_id, and after
        // it a.jpg drops out of the candidates, leaving only b.jpg.
        Assert.Equal(1, bll.RenameSmallPic(Convert.ToInt32(files[0].f_id), "/uploads/SmallPic/a_small.jpg", "文字"));
        Assert.Equal("b.jpg", bll.GetNoThumbnailFiles(20).Single().f_files_name);
        Assert.Equal("文字", db.ExecuteScalar("select f_pic_txt from File where f_files_name='a.jpg'"));
    }

    [Fact]
    public void ConverAllToMP4_flags_non_mp4_videos_and_the_system_row()
    {
        var db = SystemDataTests.NewDatabase();
        new SystemInfoBLL(db).Insert(new SystemInfoModel { si_version = "" });
        // The flag is forced to 0 first so that a later "1" can only come from ConverAllToMP4.
        db.ExecuteNonQuery("update SystemInfo set si_wait_convert_video=0");
        var bll = new FileBLL(db);
        Assert.Equal(0, bll.ConverAllToMP4());
        Assert.Equal("0", new SystemInfoBLL(db).GetTop1Model()!.si_wait_convert_video);

        // Only the .MKV row is flagged, which shows the extension check ignores case and skips
        // .mp4 and .jpg; the count is 1 and the system row's wait flag becomes "1".
        AddFile(db, "a.mkv", ".MKV", "x");
        AddFile(db, "b.mp4", ".mp4", "x");
        AddFile(db, "c.jpg", ".jpg", "x");
        Assert.Equal(1, bll.ConverAllToMP4());
        Assert.Equal("a.mkv", db.ExecuteScalar("select f_files_name from File where f_conver_to_mp4=1"));
        Assert.Equal("1", new SystemInfoBLL(db).GetTop1Model()!.si_wait_convert_video);
    }

    [Fact]
    public void SysGuard_saves_then_updates_one_key()
    {
        var db = SystemDataTests.NewDatabase();
        var bll = new SysGuardBLL(db);
        Assert.Null(bll.GetModel("LastRunTicks"));
        // Saving the same key twice updates in place: the value ends as "2" and the table holds
        // one row.
        bll.SaveOrUpdate("LastRunTicks", "1");
        bll.SaveOrUpdate("LastRunTicks", "2");
        Assert.Equal("2", bll.GetModel("LastRunTicks")!.sg_value);
        Assert.Equal(1L, db.ExecuteScalar("select count(*) from SysGuard"));
    }

    [Fact]
    public void Default_script_is_replaced_on_each_start_and_a_user_script_of_that_name_stays()
    {
        var db = SystemDataTests.NewDatabase();
        var bll = new ScriptsBLL(db);
        AddScript(bll, "QQ文件传输", "");
        // Each pass stands for one program start. After two passes there is one hidden default and
        // the user's visible script of the same name, so DelDefaultScript removes the s_show 0 row
        // and keeps the s_show 1 row.
        for (int i = 0; i < 2; i++)
        {
            bll.DelDefaultScript();
            bll.Insert(new ScriptsModel { s_name = "QQ文件传输", s_script = "[]", s_show = "0", s_addtime = "2025-01-01 00:00:00" });
        }
        Assert.Equal(1L, db.ExecuteScalar("select count(*) from Scripts where s_show=0"));
        Assert.Equal(1L, db.ExecuteScalar("select count(*) from Scripts where s_show=1"));
    }

    [Fact]
    public void Website_import_links_each_row_to_the_id_its_insert_returned()
    {
        var db = SystemDataTests.NewDatabase();
        // Each Insert returns a response whose obj holds the new row; that id is fed to the next
        // insert, the job id into the category and the category id into the link.
        var job = new JobsBLL(db).Insert(new JobsRequest { name = "设计" }, 1);
        var categories = new WebsiteCategoriesBLL(db);
        var category = categories.Insert(new WebsiteCategoriesRequest { job_id = job.obj!.j_id, user_id = "1", title = "素材", is_top_menu = "1", sub_title = "" }, 1);
        Assert.Equal(ApiStatusCode.Status_Success, category.Status);
        // Looking the category up by title, job id and user id must find the same wc_id that the
        // insert returned.
        Assert.Equal(category.obj!.wc_id, categories.GetModel("素材", Convert.ToInt32(job.obj.j_id), 1)!.wc_id);

        var link = new WebsiteLinksBLL(db).Insert(new WebsiteLinksRequest { category_id = Convert.ToInt32(category.obj.wc_id), user_id = "1", name = "n", url = "u" }, 1);
        Assert.Equal(category.obj.wc_id, link.obj!.wl_category_id);
    }

    [Fact]
    public void Login_keeps_one_admin_whose_token_is_the_latest()
    {
        var db = SystemDataTests.NewDatabase();
        var bll = new UserInfoBLL(db);
        Assert.Null(bll.GetAdminModel());
        // Two saves for one account leave one UserInfo row holding the newer token.
        bll.SaveAdminToken("13800000000", "t1");
        bll.SaveAdminToken("13800000000", "t2");
        Assert.Equal("t2", bll.GetAdminModel()!.ui_token);
        Assert.Equal(1L, db.ExecuteScalar("select count(*) from UserInfo"));
    }

    [Fact]
    public void Rename_moves_only_the_files_own_folder()
    {
        var db = SystemDataTests.NewDatabase();
        string uploads = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(uploads, "2024_01"));
        new FloderListBLL(db).AddFolders("/2024_01/");
        // The second file's route differs from the folder only by '-' in place of '_'. In SQL LIKE
        // '_' matches any single character, so this row checks that the rename leaves that route
        // as it was.
        db.ExecuteNonQuery("insert into File (f_files_name,f_files_rel_name,f_files_img,f_files_size,f_type,f_route,f_upload_time,f_file_extensions) values ('a.jpg','a.jpg','',1,'jpg','/2024_01/','2025-01-01','.jpg'),('b.jpg','b.jpg','',1,'jpg','/2024-01/','2025-01-01','.jpg')");

        // The call must return 1, create the "a" directory on disk and give FloderList a row named
        // "a" with path /a/.
        Assert.Equal(1, new FileBLL(db).Rename(1, uploads, 1, "a", out _));
        Assert.True(Directory.Exists(Path.Combine(uploads, "a")));
        Assert.Equal("/2024-01/", db.ExecuteScalar("select f_route from File where f_id=2"));
        Assert.Equal("a", db.ExecuteScalar("select fl_name from FloderList where fl_path='/a/'"));
        Directory.Delete(uploads, true);
    }

    [Fact]
    public void Available_port_is_the_preferred_one_unless_it_is_taken()
    {
        // Port 0 lets the OS pick a free port. While the listener holds it GetAvailablePort must
        // return another port, and after Stop it must return the same port.
        var listener = new TcpListener(IPAddress.Any, 0);
        listener.Start();
        int taken = ((IPEndPoint)listener.LocalEndpoint).Port;
        Assert.NotEqual(taken, NetworkHelper.GetAvailablePort(taken));
        listener.Stop();
        Assert.Equal(taken, NetworkHelper.GetAvailablePort(taken));
    }
}
