/*
 * Checks FileBLL.AddMissingFiles on a temporary uploads tree holding nested folders, a SmallPic
 * folder and a top-level file. The first scan must record entries and a rescan must record none,
 * so existing rows are never added again. Folder rows must link child to parent through fl_preId,
 * and nothing under SmallPic may be recorded.
 */
using ObsaRixWebsite.BLL;
using Xunit;

namespace ObsaRix.Tests;

/// <summary>
/// NAS全量/增量入库（UpdateFileInfoWindow、AddFilesWindow）所依靠的 FileBLL.AddMissingFiles
/// </summary>
public class NasImportTests
{
    [Fact]
    public void Nas_rescan_records_missing_folders_and_files_once_and_skips_program_folders()
    {
        var db = SystemDataTests.NewDatabase();
        string uploads = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(uploads, "照片", "2024"));
        Directory.CreateDirectory(Path.Combine(uploads, "SmallPic"));
        File.WriteAllText(Path.Combine(uploads, "照片", "2024", "a.jpg"), "x");
        File.WriteAllText(Path.Combine(uploads, "SmallPic", "a_small.jpg"), "x");
        File.WriteAllText(Path.Combine(uploads, "readme.txt"), "x");
        var bll = new FileBLL(db);

        Assert.Equal(2, bll.AddMissingFiles(uploads, "/"));
        // The rescan returns 0, so nothing already stored is inserted twice.
        Assert.Equal(0, bll.AddMissingFiles(uploads, "/"));
        Assert.Equal("/照片/2024/", db.ExecuteScalar("select f_route from File where f_files_rel_name='a.jpg'"));
        var parentId = db.ExecuteScalar("select fl_id from FloderList where fl_path='/照片/'");
        // The nested folder's fl_preId must equal the fl_id of its parent folder's row.
        Assert.Equal(parentId, db.ExecuteScalar("select fl_preId from FloderList where fl_path='/照片/2024/'"));
        Assert.Equal(0L, db.ExecuteScalar("select count(*) from FloderList where fl_path like '/SmallPic/%'"));
        Directory.Delete(uploads, true);
    }
}
