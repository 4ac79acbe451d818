/*
 * Row shapes for the File and FloderList tables, one property per column. Almost every value, ids
 * and flags included, is a string that defaults to empty rather than null.
 */
namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 文件（File 表）
    /// </summary>
    public class FileModel
    {
        /// <summary>
        /// Stored as text, but ImageRecognitionService passes it through Convert.ToInt32, so it
        /// must hold an integer there or that image fails to be tagged.
        /// </summary>
        public string f_id { get; set; } = "";
        public string f_user_id { get; set; } = "";
        public string f_files_name { get; set; } = "";
        /// <summary>
        /// ImageRecognitionService builds an image's disk path as wwwroot/uploads plus f_route plus
        /// f_files_rel_name, joined as plain strings. For example, route "/photos/" and name
        /// "cat.jpg" give uploads\photos\cat.jpg, so f_route needs its leading slash.
        /// </summary>
        public string f_files_rel_name { get; set; } = "";
        public string f_mp4_file { get; set; } = "";
        public string f_conver_to_mp4 { get; set; } = "";
        public string f_tags { get; set; } = "";
        public string f_pic_txt { get; set; } = "";
        public string f_deleted { get; set; } = "";
        public string f_md5_name { get; set; } = "";
        public string f_old_name { get; set; } = "";
        public string f_delete_time { get; set; } = "";
        public string f_overview { get; set; } = "";
        public string f_rating { get; set; } = "";
        public string f_release_date { get; set; } = "";
        public string f_backdrop_path { get; set; } = "";
        public string f_poster_path { get; set; } = "";
        public string f_genres { get; set; } = "";
        public string f_cast { get; set; } = "";
        public string f_director { get; set; } = "";
        public string f_runtime { get; set; } = "";
        public string f_files_img { get; set; } = "";
        public string f_files_size { get; set; } = "";
        public string f_type { get; set; } = "";
        public string f_show { get; set; } = "";
        public string f_permission_ids { get; set; } = "";
        public string f_route { get; set; } = "";
        public string f_upload_time { get; set; } = "";
        public string f_file_extensions { get; set; } = "";
    }

    /// <summary>
    /// 文件夹（FloderList 表）
    /// </summary>
    public class FloderListModel
    {
        public string fl_id { get; set; } = "";
        public string fl_path { get; set; } = "";
        public string fl_name { get; set; } = "";
        public string fl_preId { get; set; } = "";
        public string fl_permission_ids { get; set; } = "";
        /// <summary>
        /// The only numeric column in these two rows. Every other value, including fl_show and
        /// fl_deleted, is carried as text.
        /// </summary>
        public int fl_userId { get; set; }
        public string fl_show { get; set; } = "";
        public string fl_deleted { get; set; } = "";
        public string fl_create_time { get; set; } = "";
    }
}
