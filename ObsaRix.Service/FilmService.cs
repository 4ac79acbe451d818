/*
 * Fills in film details for videos that lack them. Each video's file name, without extension, is
 * posted to the server, and the returned fields are stored. Videos are queried one after another.
 * An unsuccessful or empty response leaves that video unchanged and moves on, but an exception is
 * logged and ends the whole run, leaving later videos for the next call.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix.Service
{
    /// <summary>
    /// 影视资料：给 /视频/ 下还没有影视资料的视频，按标题向服务端查询并保存
    /// </summary>
    public class FilmService
    {
        private readonly FileBLL mFileBLL;

        public FilmService(string webSitePath)
        {
            mFileBLL = new FileBLL(new DataHelper20251029(Path.Combine(webSitePath, "ObsaRix.db")));
        }

        /// <summary>
        /// 查询并保存影视资料（查不到的保持原样）
        /// </summary>
        public async Task GetFilmInfoAsync()
        {
            var apiHelper = new ApiHelper();
            foreach (var file in mFileBLL.GetNoFilmInfoVideos())
            {
                try
                {
                    // For example, a stored name Inception.mkv is looked up as Inception.
                    string title = Path.GetFileNameWithoutExtension(file.f_files_name);
                    var response = await apiHelper.PostAsync<FilmInfo>("FilmInfo", new { title });
                    if (response?.Status == ApiStatusCode.Status_Success && response.obj != null)
                    {
                        var info = response.obj;
                        // f_id is converted to int for the update, and every field is stored as
                        // received, empty defaults included.
                        mFileBLL.SetFilmInfo(Convert.ToInt32(file.f_id), info.overview, info.rating, info.release_date, info.backdrop_path,
                            info.poster_path, info.genres, info.cast, info.director, info.runtime);
                    }
                }
                catch (Exception ex)
                {
                    LogUtils.LogInfo($"查询影视资料 {file.f_files_name} 失败：{ex.Message}", LogType.LogErr);
                    return;
                }
            }
        }

        /// <summary>
        /// 服务端返回的影视资料
        /// </summary>
        private class FilmInfo
        {
            /// <summary>
            /// Property names follow the payload's field names. Absent text fields stay empty
            /// rather than null.
            /// </summary>
            public string overview { get; set; } = "";
            public double rating { get; set; }
            public string release_date { get; set; } = "";
            public string backdrop_path { get; set; } = "";
            public string poster_path { get; set; } = "";
            public string genres { get; set; } = "";
            public string cast { get; set; } = "";
            public string director { get; set; } = "";
            public int runtime { get; set; }
        }
    }
}
