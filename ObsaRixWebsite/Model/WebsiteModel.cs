/*
 * Two forms of the website-link directory. One is a nested JSON document of categories, per-job
 * categories and links, held as text in WebsiteRecordModel.wr_json. The other is flat table rows
 * for Jobs, WebsiteCategories and WebsiteLinks, tied together by id columns. Request classes carry
 * the fields for adding a category, link or job, and SysGuardModel is a key-value row. Almost
 * every value, ids and flags included, is a string that defaults to empty.
 */
namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 默认网址数据（WebsiteRecord.wr_json / SystemData.WebInitData 的结构）
    /// </summary>
    public class WebSiteRecordJson
    {
        /// <summary>
        /// Both lists are nullable and stay null, not empty, when the JSON omits them, so check
        /// before iterating.
        /// </summary>
        public List<WebSiteTypeData>? TypeDataArr { get; set; }
        public List<WebSiteJobTypeData>? JobTypeDataArr { get; set; }
    }

    /// <summary>
    /// 网址分类
    /// </summary>
    public class WebSiteTypeData
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public string SubTitle { get; set; } = "";
        /// <summary>
        /// Nullable so that a missing value stays distinct from false. The table form,
        /// wc_is_top_menu, is text instead.
        /// </summary>
        public bool? TopMenu { get; set; }
        public List<WebSiteUrlData>? UrlArr { get; set; }
    }

    /// <summary>
    /// 网址
    /// </summary>
    public class WebSiteUrlData
    {
        public string Name { get; set; } = "";
        public string Descr { get; set; } = "";
        public string Url { get; set; } = "";
        public string Icon { get; set; } = "";
        /// <summary>
        /// Kept as text, so sorting on it directly puts "10" before "9". Parse it before ordering.
        /// The same holds for wc_index, wl_index and j_index.
        /// </summary>
        public string Index { get; set; } = "";
        public string CatId { get; set; } = "";
        public string Id { get; set; } = "";
    }

    /// <summary>
    /// 职业及其网址分类
    /// </summary>
    public class WebSiteJobTypeData
    {
        public string Job { get; set; } = "";
        public List<WebSiteTypeData>? TypeDataArr { get; set; }
    }

    /// <summary>
    /// 网址数据记录（WebsiteRecord 表）
    /// </summary>
    public class WebsiteRecordModel
    {
        public string wr_id { get; set; } = "";
        public string wr_json { get; set; } = "";
        public string wr_updatetime { get; set; } = "";
    }

    /// <summary>
    /// 网址分类（WebsiteCategories 表）
    /// </summary>
    public class WebsiteCategoriesModel
    {
        public string wc_id { get; set; } = "";
        public string wc_job_id { get; set; } = "";
        public string wc_user_id { get; set; } = "";
        public string wc_title { get; set; } = "";
        public string wc_sub_title { get; set; } = "";
        public string wc_is_top_menu { get; set; } = "";
        public string wc_index { get; set; } = "";
        public string wc_show { get; set; } = "";
    }

    /// <summary>
    /// 网址链接（WebsiteLinks 表）
    /// </summary>
    public class WebsiteLinksModel
    {
        public string wl_id { get; set; } = "";
        public string wl_category_id { get; set; } = "";
        public string wl_user_id { get; set; } = "";
        public string wl_name { get; set; } = "";
        public string wl_url { get; set; } = "";
        public string wl_icon { get; set; } = "";
        public string wl_descr { get; set; } = "";
        public string wl_deleted { get; set; } = "";
        /// <summary>
        /// Held as text like the other columns, so the count must be parsed before it can be
        /// increased.
        /// </summary>
        public string wl_click_times { get; set; } = "";
        public string wl_index { get; set; } = "";
        public string wl_first_letters { get; set; } = "";
        public string wl_show { get; set; } = "";
    }

    /// <summary>
    /// 职业（Jobs 表）
    /// </summary>
    public class JobsModel
    {
        public string j_id { get; set; } = "";
        public string j_user_id { get; set; } = "";
        public string j_name { get; set; } = "";
        public string j_index { get; set; } = "";
        public string j_show { get; set; } = "";
    }

    /// <summary>
    /// 新增网址分类请求
    /// </summary>
    public class WebsiteCategoriesRequest
    {
        public string job_id { get; set; } = "";
        public string user_id { get; set; } = "";
        public string title { get; set; } = "";
        /// <summary>
        /// Text, unlike the nullable bool TopMenu in the JSON form.
        /// </summary>
        public string is_top_menu { get; set; } = "";
        public string sub_title { get; set; } = "";
    }

    /// <summary>
    /// 新增网址链接请求
    /// </summary>
    public class WebsiteLinksRequest
    {
        /// <summary>
        /// The only numeric field among these requests, whereas wl_category_id in WebsiteLinksModel
        /// is text.
        /// </summary>
        public int category_id { get; set; }
        public string user_id { get; set; } = "";
        public string name { get; set; } = "";
        public string url { get; set; } = "";
        public string icon { get; set; } = "";
        public string descr { get; set; } = "";
    }

    /// <summary>
    /// 新增职业请求
    /// </summary>
    public class JobsRequest
    {
        /// <summary>
        /// Only a name is sent. Unlike the category and link requests, there is no user_id.
        /// </summary>
        public string name { get; set; } = "";
    }

    /// <summary>
    /// 防篡改键值（SysGuard 表）
    /// </summary>
    public class SysGuardModel
    {
        public string sg_key { get; set; } = "";
        public string sg_value { get; set; } = "";
    }
}
