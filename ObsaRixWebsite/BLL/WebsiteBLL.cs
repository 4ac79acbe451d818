/*
 * Groups data access for a link directory. WebsiteRecord holds saved records, read newest first.
 * Jobs, WebsiteCategories and WebsiteLinks form a tree: each category carries a wc_job_id and each
 * link a wl_category_id. Each Insert uses SQLite's returning *, so the new row comes back through
 * Query in the same statement, and it wraps that row in a success response. Each new row is placed
 * last in its group by setting its index column to the number of rows already in that group.
 */
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 网址数据记录（WebsiteRecord 表）
    /// </summary>
    public class WebsiteRecordBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public WebsiteRecordBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 取最新的一条网址数据，没有时返回 null
        /// </summary>
        public WebsiteRecordModel? GetData()
        {
            // The row with the highest wr_id counts as the newest.
            return mDataHelper.Query<WebsiteRecordModel>("select * from WebsiteRecord order by wr_id desc limit 1").FirstOrDefault();
        }
    }

    /// <summary>
    /// 网址分类（WebsiteCategories 表）
    /// </summary>
    public class WebsiteCategoriesBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public WebsiteCategoriesBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 新增分类，obj 为新增的行
        /// </summary>
        public JsonDetailResponse<WebsiteCategoriesModel> Insert(WebsiteCategoriesRequest request, int userId)
        {
            // Index trace: with three categories already under this user and job, the subquery
            // returns 3, so the new row gets wc_index 3 and sorts after 0–2. @p0 and @p1 are
            // reused in the subquery, so the count is per user and job. job_id is parsed with
            // Convert.ToInt32, and is_top_menu maps "1" to 1 and anything else to 0.
            var row = mDataHelper.Query<WebsiteCategoriesModel>("insert into WebsiteCategories (wc_job_id,wc_user_id,wc_title,wc_sub_title,wc_is_top_menu,wc_index) values (@p0,@p1,@p2,@p3,@p4,(select count(*) from WebsiteCategories where wc_user_id=@p1 and wc_job_id=@p0)) returning *",
                Convert.ToInt32(request.job_id), userId, request.title, request.sub_title, request.is_top_menu == "1" ? 1 : 0).FirstOrDefault();
            // Status is success whenever no exception was thrown. row is null if the statement
            // returned nothing.
            return new JsonDetailResponse<WebsiteCategoriesModel> { Status = ApiStatusCode.Status_Success, Msg = "添加成功", SysDate = DateTime.Now.ToString("yyyyMMddHHmmssfff"), obj = row };
        }

        /// <summary>
        /// 按标题、职业、用户取分类，没有时返回 null
        /// </summary>
        public WebsiteCategoriesModel? GetModel(string title, int jobId, int userId)
        {
            // When titles are duplicated, the row with the highest wc_id is returned.
            return mDataHelper.Query<WebsiteCategoriesModel>("select * from WebsiteCategories where wc_title=@p0 and wc_job_id=@p1 and wc_user_id=@p2 order by wc_id desc limit 1", title, jobId, userId).FirstOrDefault();
        }
    }

    /// <summary>
    /// 网址链接（WebsiteLinks 表）
    /// </summary>
    public class WebsiteLinksBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public WebsiteLinksBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 新增网址，obj 为新增的行
        /// </summary>
        public JsonDetailResponse<WebsiteLinksModel> Insert(WebsiteLinksRequest request, int userId)
        {
            // The wl_index count groups by category only, while the category insert also groups by
            // user.
            var row = mDataHelper.Query<WebsiteLinksModel>("insert into WebsiteLinks (wl_category_id,wl_user_id,wl_name,wl_url,wl_icon,wl_descr,wl_index) values (@p0,@p1,@p2,@p3,@p4,@p5,(select count(*) from WebsiteLinks where wl_category_id=@p0)) returning *",
                request.category_id, userId, request.name, request.url, request.icon, request.descr).FirstOrDefault();
            return new JsonDetailResponse<WebsiteLinksModel> { Status = ApiStatusCode.Status_Success, Msg = "添加成功", SysDate = DateTime.Now.ToString("yyyyMMddHHmmssfff"), obj = row };
        }
    }

    /// <summary>
    /// 职业（Jobs 表）
    /// </summary>
    public class JobsBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public JobsBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 新增职业，obj 为新增的行
        /// </summary>
        public JsonDetailResponse<JobsModel> Insert(JobsRequest request, int userId)
        {
            // j_index counts this user's existing jobs, so a user's first job gets 0.
            var row = mDataHelper.Query<JobsModel>("insert into Jobs (j_user_id,j_name,j_index) values (@p0,@p1,(select count(*) from Jobs where j_user_id=@p0)) returning *",
                userId, request.name).FirstOrDefault();
            return new JsonDetailResponse<JobsModel> { Status = ApiStatusCode.Status_Success, Msg = "添加成功", SysDate = DateTime.Now.ToString("yyyyMMddHHmmssfff"), obj = row };
        }
    }
}
