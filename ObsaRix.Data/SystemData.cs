/*
 * Supplies fixed database setup content for the program: one SQLite script, returned as separately
 * runnable chunks, and a JSON document of link categories, along with a one-member enum. Nothing
 * here opens a connection, runs SQL or holds changing state, so callers decide when to run the
 * chunks and how to use the JSON. The chunks come back in script order. That order matters: each
 * CREATE INDEX follows the table it indexes, and each DROP TABLE comes just before the CREATE
 * TABLE of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObsaRix.Data
{
    /// <summary>
    /// Every member returns constant content, so no setup call is needed first. A few schema rules
    /// matter to code that writes rows. vs_visit_id and sal_event_id are UNIQUE, so inserting a
    /// repeated value fails with a constraint error. The *_utc columns have no default, so every
    /// insert must supply them. Columns with DEFAULT (datetime('now','localtime')) get the insert
    /// moment as local-time text when left out. Each index pairs a key column with its time column
    /// DESC, which orders that key's rows newest first.
    /// </summary>
    public static class SystemData
    {
        /// <summary>
        /// Builds a new list on every call, so a caller may change the list it gets. Most tables
        /// use IF NOT EXISTS, which in SQLite leaves an existing table as it is. A column added to
        /// this text therefore never reaches a database that already has that table. Jobs,
        /// WebsiteCategories and WebsiteLinks are the exception: a DROP chunk runs before each of
        /// their CREATE chunks, so running the whole list empties them. SQLite does not enforce the
        /// n in nvarchar(n), so those lengths limit nothing.
        /// </summary>
        public static List<string> GetCreateTableSql()
        {
            // Regex.Split with the pattern // cuts at every place those two characters appear,
            // because neither is a regex metacharacter. The resulting chunks keep their
            // surrounding newlines and any -- comment lines. A chunk is not always a single
            // statement: the PermissionList chunk holds two inserts, and the DROP chunks end with
            // a semicolon. Because the split is purely textual, no statement text may contain //,
            // whether in a default value or a comment. On a freshly created PermissionList the two
            // inserts get ids 1 and 2, the same numbers used by the ,{1}, permission defaults and
            // by ui_permission_id default 2.
            return Regex.Split(@"
CREATE TABLE IF NOT EXISTS  FloderList (
fl_id INTEGER PRIMARY KEY AUTOINCREMENT,
fl_path nvarchar(500) not null,
fl_name nvarchar(500) not null,
fl_preId int not null default 0,
fl_permission_ids nvarchar(2000) not null default ',{1},',
fl_userId int not null default 1,
fl_show int not null default 1,
fl_deleted int not null default 0,
fl_create_time datetime not null
)
//
CREATE TABLE IF NOT EXISTS  File (
f_id INTEGER PRIMARY KEY AUTOINCREMENT,
f_user_id int NOT NULL default 1,
f_files_name nvarchar(200) not null,
f_files_rel_name nvarchar(200) not null,
f_mp4_file nvarchar(200) not null default '',
f_conver_to_mp4 int not null default 0,
f_tags nvarchar(500) not null default '',
f_pic_txt TEXT not null default '',

f_deleted int not null default 0,
f_md5_name nvarchar(500) not null default '',
f_old_name nvarchar(500) not null default '',
f_delete_time datetime,

f_overview nvarchar(3000) not null default '',
f_rating REAL NOT NULL DEFAULT 0.0,             -- 评分 (REAL 对应 C# 的 double)
f_release_date nvarchar(100) not null default '',
f_backdrop_path nvarchar(1000) not null default '',
f_poster_path nvarchar(1000) not null default '',

f_genres TEXT,                                  -- [新增] 影视类型
f_cast TEXT,                                    -- [新增] 演员阵容
f_director TEXT,                                -- [新增] 导演
f_runtime INTEGER DEFAULT 0,                    -- [新增] 时长(分钟) 


f_files_img nvarchar(400) not null,
f_files_size BIGINT not null,
f_type nvarchar(200) not null,
f_show int not null default 1,
f_permission_ids nvarchar(2000) not null default ',{1},',
f_route nvarchar(500) not null default '/',
f_upload_time datetime not null,
f_file_extensions nvarchar(200) not null
)
//
CREATE TABLE IF NOT EXISTS DeleteRecord (
dr_id INTEGER PRIMARY KEY AUTOINCREMENT,
dr_name nvarchar(300) not null,
dr_path nvarchar(300) not null,
dr_files_img nvarchar(400) not null,
dr_md5_name nvarchar(300) not null,
dr_type nvarchar(30) not null default 'folder',
dr_delete_time datetime not null,
dr_pur_id int not null,
dr_sub_path_list nvarchar(5000) not null default '',
dr_delete_user_id int not null
)
//
CREATE TABLE IF NOT EXISTS PermissionList (
    pl_id INTEGER PRIMARY KEY AUTOINCREMENT,
    pl_name nvarchar(200) not null
)
//
insert into PermissionList (pl_name) values ('管理员');
insert into PermissionList (pl_name) values ('游客');
//
CREATE TABLE IF NOT EXISTS  WebsiteRecord ( 
    wr_id INTEGER PRIMARY KEY AUTOINCREMENT,
    wr_json nvarchar(2000),
    wr_updatetime TEXT NOT NULL DEFAULT (datetime('now','localtime'))
)
//
CREATE TABLE IF NOT EXISTS  RequiredMatters ( 
    rm_id INTEGER PRIMARY KEY AUTOINCREMENT,
    rm_tt nvarchar(1000) NOT NULL,
    rm_ct TEXT NOT NULL,
    rm_type TEXT NOT NULL,
    rm_notice_date datetime,
    rm_notice_day int,
    rm_notice_time time,
    rm_notice_next_date datetime,
    rm_notice_week nvarchar(100),
    rm_voice nvarchar(1000),
    rm_man nvarchar(100),
    rm_emotion nvarchar(100),
    rm_repeat_time int not null default 10,
    rm_addtime TEXT NOT NULL DEFAULT (datetime('now','localtime'))
)
//
CREATE TABLE IF NOT EXISTS  SearchRecord (
    sr_id INTEGER PRIMARY KEY AUTOINCREMENT,
    sr_kw nvarchar(1000) NOT NULL,
    sr_type nvarchar(1000) NOT NULL,
    sr_addtime TEXT NOT NULL DEFAULT (datetime('now','localtime'))
)
//
CREATE TABLE IF NOT EXISTS  SearchResourceInfo (
    sri_id INTEGER PRIMARY KEY AUTOINCREMENT,
    sri_sr_id int NOT NULL,
    sri_tt nvarchar(1000) NOT NULL,
    sri_pic nvarchar(1000) NOT NULL,
    sri_url nvarchar(1000) NOT NULL,
    sri_addtime TEXT NOT NULL DEFAULT (datetime('now','localtime'))
)
//
CREATE TABLE IF NOT EXISTS  UserInfo (
    ui_id INTEGER PRIMARY KEY AUTOINCREMENT,
    ui_name nvarchar(20) NOT NULL,
    ui_pwd nvarchar(100) NOT NULL,
    ui_token nvarchar(100) NOT NULL,
    ui_website_bg nvarchar(500),
    ui_permission_id int NOT NULL default 2,
    ui_login_time TEXT NOT NULL DEFAULT (datetime('now','localtime'))
)
//
-- NAS 访客会话：普通请求只更新会话汇总，避免静态资源和视频分段产生海量日志
CREATE TABLE IF NOT EXISTS VisitorSession
(
    vs_id INTEGER PRIMARY KEY AUTOINCREMENT,
    vs_visit_id nvarchar(64) NOT NULL UNIQUE,
    vs_user_id INTEGER,
    vs_user_name nvarchar(100) NOT NULL DEFAULT '',
    vs_ip nvarchar(45) NOT NULL,
    vs_ip_hash nvarchar(64) NOT NULL,
    vs_ip_source INTEGER NOT NULL DEFAULT 0,
    vs_access_type INTEGER NOT NULL DEFAULT 0,
    vs_client_type INTEGER NOT NULL DEFAULT 0,
    vs_auth_type INTEGER NOT NULL DEFAULT 0,
    vs_user_agent nvarchar(1000) NOT NULL DEFAULT '',
    vs_last_route_group nvarchar(200) NOT NULL DEFAULT '',
    vs_first_seen_utc TEXT NOT NULL,
    vs_last_seen_utc TEXT NOT NULL,
    vs_request_count INTEGER NOT NULL DEFAULT 1,
    vs_bytes_in BIGINT NOT NULL DEFAULT 0,
    vs_bytes_out BIGINT NOT NULL DEFAULT 0,
    vs_status INTEGER NOT NULL DEFAULT 1,
    vs_end_reason INTEGER NOT NULL DEFAULT 0,
    vs_risk_level INTEGER NOT NULL DEFAULT 0
)
//
CREATE INDEX IF NOT EXISTS IX_VisitorSession_LastSeen
ON VisitorSession(vs_last_seen_utc DESC)
//
CREATE INDEX IF NOT EXISTS IX_VisitorSession_User
ON VisitorSession(vs_user_id, vs_last_seen_utc DESC)
//
CREATE INDEX IF NOT EXISTS IX_VisitorSession_IpHash
ON VisitorSession(vs_ip_hash, vs_last_seen_utc DESC)
//
CREATE INDEX IF NOT EXISTS IX_VisitorSession_Risk
ON VisitorSession(vs_risk_level, vs_last_seen_utc DESC)
//
-- 关键安全行为只追加，不提供普通业务修改接口
CREATE TABLE IF NOT EXISTS SecurityAuditLog
(
    sal_id INTEGER PRIMARY KEY AUTOINCREMENT,
    sal_event_id nvarchar(64) NOT NULL UNIQUE,
    sal_visit_id nvarchar(64) NOT NULL,
    sal_user_id INTEGER,
    sal_user_name nvarchar(100) NOT NULL DEFAULT '',
    sal_ip nvarchar(45) NOT NULL,
    sal_access_type INTEGER NOT NULL DEFAULT 0,
    sal_client_type INTEGER NOT NULL DEFAULT 0,
    sal_auth_type INTEGER NOT NULL DEFAULT 0,
    sal_event_type INTEGER NOT NULL,
    sal_action nvarchar(100) NOT NULL,
    sal_resource_type INTEGER NOT NULL DEFAULT 0,
    sal_resource_id nvarchar(100) NOT NULL DEFAULT '',
    sal_resource_name nvarchar(500) NOT NULL DEFAULT '',
    sal_result INTEGER NOT NULL DEFAULT 0,
    sal_reason_code nvarchar(100) NOT NULL DEFAULT '',
    sal_http_status INTEGER NOT NULL DEFAULT 0,
    sal_risk_level INTEGER NOT NULL DEFAULT 0,
    sal_request_id nvarchar(64) NOT NULL DEFAULT '',
    sal_detail_json TEXT NOT NULL DEFAULT '{}',
    sal_event_time_utc TEXT NOT NULL,
    sal_prev_hash nvarchar(64) NOT NULL DEFAULT '',
    sal_row_hash nvarchar(64) NOT NULL DEFAULT ''
)
//
CREATE INDEX IF NOT EXISTS IX_SecurityAuditLog_Time
ON SecurityAuditLog(sal_event_time_utc DESC)
//
CREATE INDEX IF NOT EXISTS IX_SecurityAuditLog_Visit
ON SecurityAuditLog(sal_visit_id, sal_event_time_utc DESC)
//
CREATE INDEX IF NOT EXISTS IX_SecurityAuditLog_User
ON SecurityAuditLog(sal_user_id, sal_event_time_utc DESC)
//
CREATE INDEX IF NOT EXISTS IX_SecurityAuditLog_Event
ON SecurityAuditLog(sal_event_type, sal_event_time_utc DESC)
//
CREATE INDEX IF NOT EXISTS IX_SecurityAuditLog_Risk
ON SecurityAuditLog(sal_risk_level, sal_event_time_utc DESC)
//
CREATE TABLE IF NOT EXISTS  SystemInfo (
    si_id INTEGER PRIMARY KEY AUTOINCREMENT,
    si_version nvarchar(200) NOT NULL,
    si_windows_version nvarchar(200),
    si_windows_memory nvarchar(200),
    si_windows_cpu_info nvarchar(200),
    si_mac_address nvarchar(200),
    si_homepage_bg_img nvarchar(500),
    si_homepage_bg_music nvarchar(500),

    si_paths nvarchar(3000),

    si_start_time int NOT NULL default 0,
    si_shutdown int NOT NULL default 0,
    si_forbidden_reg int NOT NULL default 0,
    si_cert nvarchar(2000) NOT NULL default '',
    si_wait_get_thumbnail int NOT NULL default 1,
    si_wait_convert_video int NOT NULL default 1,
    si_phone nvarchar(20),
    si_stime datetime,
    si_etime datetime,
    si_server_time datetime,
    si_ui_token nvarchar(200)
)
//
CREATE TABLE IF NOT EXISTS  JournalType (
    jt_id  INTEGER PRIMARY KEY AUTOINCREMENT,
    jt_name nvarchar(100) not null,
    jt_user_id int not null default 1
)
//
CREATE TABLE IF NOT EXISTS  Journal (
    j_id INTEGER PRIMARY KEY AUTOINCREMENT,
    j_imgs nvarchar(1000) not null,
    j_tt nvarchar(1000) not null,
    j_user_id int not null default 1,
    j_view_times int not null default 0,
    j_ct TEXT not null,
    j_jt_id int not null,
    j_addtime datetime not null
)
//
CREATE TABLE IF NOT EXISTS  IncomeAndExpenditureDetails (
    iaed_id INTEGER PRIMARY KEY AUTOINCREMENT,
    iaed_tt nvarchar(1000) not null,
    iaed_dowhat nvarchar(1000) not null,
    iaed_pur nvarchar(1000) not null,
    iaed_money decimal(17,2) not null,
    iaed_addtime datetime not null
)
//
CREATE TABLE IF NOT EXISTS  TrackingRecord (
    tr_id INTEGER PRIMARY KEY AUTOINCREMENT,
    tr_kw nvarchar(1000) not null,
    tr_type nvarchar(100) not null,
    tr_count int not null default 0,
    tr_status int not null default 0,
    tr_checktime datetime not null,
    tr_addtime datetime not null
)
//
CREATE TABLE IF NOT EXISTS  TrackingRecordResult (
    trr_id INTEGER PRIMARY KEY AUTOINCREMENT,
    trr_img nvarchar(1000) not null,
    trr_url nvarchar(1000) not null,
    trr_website_name nvarchar(1000) not null,
    trr_addtime datetime not null
)
//
DROP TABLE IF EXISTS Jobs;
//
CREATE TABLE IF NOT EXISTS Jobs 
(
    j_id INTEGER PRIMARY KEY AUTOINCREMENT,
    j_user_id int not null,
    j_name nvarchar(1000) not null,
    j_index int not null,
    j_show int not null default 1
)
//
DROP TABLE IF EXISTS WebsiteCategories;
//
--网站分类
CREATE TABLE IF NOT EXISTS WebsiteCategories 
(
    wc_id INTEGER PRIMARY KEY AUTOINCREMENT,
    wc_job_id int NOT NULL,
    wc_user_id int not null,
    wc_title nvarchar(1000) not null, 
    wc_sub_title nvarchar(1000), 
    wc_is_top_menu int not null default 0,
    wc_index int not null,
    wc_show int not null default 1
)
//
DROP TABLE IF EXISTS WebsiteLinks;
//
--网站链接
CREATE TABLE IF NOT EXISTS WebsiteLinks 
(
    wl_id INTEGER PRIMARY KEY AUTOINCREMENT,
    wl_category_id int NOT NULL,
    wl_user_id int not null,
    wl_name nvarchar(1000) not null,
    wl_url nvarchar(1000) not null,
    wl_icon  nvarchar(1000),
    wl_descr nvarchar(1000),
    wl_deleted int not null default 0,
    wl_click_times int not null default 0,
    wl_index int not null,
    wl_first_letters nvarchar(1000) not null default '',
    wl_show int not null default 1
)
//
-- 创建脚本表
CREATE TABLE IF NOT EXISTS Scripts
(
s_id INTEGER PRIMARY KEY AUTOINCREMENT,
s_name NVARCHAR(100) NOT NULL,
s_script TEXT NOT NULL, 
s_voice_kw NVARCHAR(200) NOT NULL default '',-----用户对麦克风说的话，配合语音助手使用
s_waiting_run int not null default 0,--是否正在等待系统运行（MainWindow.cs定时器）
s_show int not null default 1,-----------脚本是否给用户看
s_result NVARCHAR(1000) NOT NULL default '',------脚本执行结果
s_addtime datetime not null
) 
//
CREATE TABLE IF NOT EXISTS VoiceScripts
(
vs_id INTEGER PRIMARY KEY AUTOINCREMENT,
vs_kw nvarchar(1000) NOT NULL,
vs_script_id int not null,--对应Scripts表的s_id
vs_addtime datetime not null
)
//
CREATE TABLE IF NOT EXISTS SysGuard 
(
    sg_key nvarchar(100) PRIMARY KEY,
    sg_value nvarchar(200)
)
", "//").ToList();
        }

        /// <summary>
        /// Initialized once from a verbatim string, in which each doubled quote stands for one
        /// quote character in the JSON. Every number in it, whether Id, CatId or Index, is a JSON
        /// string. Every Index is 0, so Index sets no order, and the categories run 142, 133, 134
        /// and on, not sorted by Id. Each link's CatId repeats its parent's Id: for example, the
        /// three links under category 142 carry CatId 142 and Ids 587 to 589. TopMenu is false and
        /// SubTitle and Icon are empty throughout, and JobTypeDataArr is an empty array.
        /// </summary>
        public static string WebInitData { get; } =
@"{
  ""TypeDataArr"": [
    {
      ""Id"": ""142"",
      ""Title"": ""示例"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""示例官网"",
          ""Descr"": """",
          ""Url"": ""https://www.vendor.example"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""142"",
          ""Id"": ""587""
        },
        {
          ""Name"": ""示例教程"",
          ""Descr"": """",
          ""Url"": ""https://www.vendor.example/tutorial.html"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""142"",
          ""Id"": ""588""
        },
        {
          ""Name"": ""示例更新日志"",
          ""Descr"": """",
          ""Url"": ""https://www.vendor.example/buy_contrast.html?act=update#update-record"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""142"",
          ""Id"": ""589""
        }
      ]
    },
    {
      ""Id"": ""133"",
      ""Title"": ""搜索引擎"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""百度"",
          ""Descr"": ""国内最大的搜索引擎，提供网页、图片、视频等全方位的中文搜索服务。"",
          ""Url"": ""https://www.baidu.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""133"",
          ""Id"": ""538""
        },
        {
          ""Name"": ""google"",
          ""Descr"": ""全球最大的搜索引擎，提供最全面、准确的互联网搜索与资讯服务。"",
          ""Url"": ""https://www.google.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""133"",
          ""Id"": ""539""
        },
        {
          ""Name"": ""Bing"",
          ""Descr"": ""微软推出的搜索引擎，整合了强大的AI对话功能（Copilot），国内可直接访问。"",
          ""Url"": ""https://www.bing.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""133"",
          ""Id"": ""540""
        },
        {
          ""Name"": ""头条"",
          ""Descr"": ""字节跳动旗下的综合信息搜索平台，依托今日头条海量资讯生态。"",
          ""Url"": ""https://www.toutiao.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""133"",
          ""Id"": ""542""
        }
      ]
    },
    {
      ""Id"": ""134"",
      ""Title"": ""AI"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""豆包"",
          ""Descr"": ""字节跳动推出的免费AI对话助手，支持聊天、写作、写代码及多语言翻译。"",
          ""Url"": ""https://www.doubao.com/chat/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""134"",
          ""Id"": ""543""
        },
        {
          ""Name"": ""可灵AI"",
          ""Descr"": ""快手推出的新一代AI大模型平台，主打高质量的AI视频与图像生成。"",
          ""Url"": ""https://klingai.kuaishou.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""134"",
          ""Id"": ""544""
        },
        {
          ""Name"": ""Gemini"",
          ""Descr"": ""Google推出的强大AI模型，支持多模态交互、高级推理和复杂任务处理。"",
          ""Url"": ""https://gemini.google.com/app"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""134"",
          ""Id"": ""545""
        },
        {
          ""Name"": ""即梦"",
          ""Descr"": ""字节跳动推出的AI创作平台，提供创意AI绘画和一键视频生成服务。"",
          ""Url"": ""https://jimeng.jianying.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""134"",
          ""Id"": ""546""
        },
        {
          ""Name"": ""哩布哩布AI"",
          ""Descr"": ""国内领先的AI绘画原创模型库和创作者交流社区，提供丰富的Stable Diffusion模型下载。"",
          ""Url"": ""https://www.liblib.art/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""134"",
          ""Id"": ""547""
        }
      ]
    },
    {
      ""Id"": ""135"",
      ""Title"": ""视频平台"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""抖音"",
          ""Descr"": ""国内最受欢迎的短视频平台，涵盖娱乐、生活、学习等海量内容，记录美好生活。"",
          ""Url"": ""http://www.douyin.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""135"",
          ""Id"": ""548""
        },
        {
          ""Name"": ""bilibili"",
          ""Descr"": ""国内知名的年轻世代泛娱乐文化社区，拥有海量高质量的ACG、学习与创作视频。"",
          ""Url"": ""https://www.bilibili.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""135"",
          ""Id"": ""549""
        },
        {
          ""Name"": ""腾讯视频"",
          ""Descr"": ""腾讯旗下综合视频平台，拥有海量独播电视剧、热门综艺和精品动漫资源。"",
          ""Url"": ""https://v.qq.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""135"",
          ""Id"": ""550""
        },
        {
          ""Name"": ""爱奇艺"",
          ""Descr"": ""国内领先的在线视频网站，自制剧、迷雾剧场及各类头部综艺资源丰富。"",
          ""Url"": ""https://www.iqiyi.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""135"",
          ""Id"": ""551""
        },
        {
          ""Name"": ""芒果 TV"",
          ""Descr"": ""湖南广电旗下视频平台，主打独家热门综艺、自制剧和微短剧内容。"",
          ""Url"": ""https://www.mgtv.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""135"",
          ""Id"": ""552""
        }
      ]
    },
    {
      ""Id"": ""136"",
      ""Title"": ""音乐"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""网易云音乐"",
          ""Descr"": ""强社区热评、私人 FM、独立音乐人聚集地，小众、民谣、摇滚氛围浓厚，年轻人首选。"",
          ""Url"": ""http://music.163.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""136"",
          ""Id"": ""553""
        },
        {
          ""Name"": ""QQ音乐"",
          ""Descr"": ""华语版权最全，周杰伦、华纳、索尼、环球海量曲库，数字专辑、线上演唱会、K 歌一体，全年龄段"",
          ""Url"": ""https://y.qq.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""136"",
          ""Id"": ""554""
        },
        {
          ""Name"": ""酷狗音乐"",
          ""Descr"": ""曲库量大，K 歌、伴奏、直播齐全，适合车载、广场舞、大众流行歌曲"",
          ""Url"": ""https://www.kugou.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""136"",
          ""Id"": ""555""
        },
        {
          ""Name"": ""酷我音乐"",
          ""Descr"": ""高性价比无损音质，杜比全景声，大量免费老歌、影视原声。"",
          ""Url"": ""https://www.kuwo.cn"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""136"",
          ""Id"": ""556""
        },
        {
          ""Name"": ""汽水音乐"",
          ""Descr"": ""全网短视频 BGM 热歌，和抖音互通，免费听歌，短视频热门曲最全。"",
          ""Url"": ""https://music.douyin.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""136"",
          ""Id"": ""557""
        }
      ]
    },
    {
      ""Id"": ""137"",
      ""Title"": ""装机必备"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""ToDesk"",
          ""Descr"": ""安全流畅的国产远程控制软件，支持跨平台互通，操作简单极速。"",
          ""Url"": ""https://www.todesk.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""558""
        },
        {
          ""Name"": ""UU远程"",
          ""Descr"": ""网易推出的远程控制工具，主打低延迟、高画质，专为游戏玩家设计。"",
          ""Url"": ""https://uuyc.163.com/download/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""559""
        },
        {
          ""Name"": ""QQ"",
          ""Descr"": ""腾讯推出的经典国民级即时通讯与社交软件，支持文件极速传输与多人协作。"",
          ""Url"": ""https://im.qq.com/index/?from=qqnews"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""560""
        },
        {
          ""Name"": ""迅雷"",
          ""Descr"": ""国内老牌老字号下载工具，支持BT、磁力链及多种协议高速下载。"",
          ""Url"": ""https://www.xunlei.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""561""
        },
        {
          ""Name"": ""微信"",
          ""Descr"": ""腾讯推出的全能型国民级社交软件，集聊天、支付、小程序与生活服务于一体。"",
          ""Url"": ""https://weixin.qq.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""562""
        },
        {
          ""Name"": ""winrar"",
          ""Descr"": ""经典且强大的文件压缩与解压缩软件，Windows电脑必装工具。"",
          ""Url"": ""https://www.winrar.com.cn/download.htm"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""563""
        },
        {
          ""Name"": ""windows11"",
          ""Descr"": ""微软最新一代个人电脑操作系统官方下载入口。"",
          ""Url"": ""https://www.microsoft.com/zh-cn/software-download/windows11"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""564""
        },
        {
          ""Name"": ""向日葵"",
          ""Descr"": ""国内知名的老牌远程控制软件，功能全面，支持各类设备与企业级运维。"",
          ""Url"": ""https://sunlogin.oray.com/download"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""565""
        },
        {
          ""Name"": ""chrome"",
          ""Descr"": ""Google推出的网页浏览器，速度极快、扩展插件丰富，全球市场占有率第一。"",
          ""Url"": ""https://www.google.com/chrome/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""566""
        },
        {
          ""Name"": ""百度网盘"",
          ""Descr"": ""国内主流的云存储服务，提供超大空间、文件在线预览与便捷分享功能。"",
          ""Url"": ""https://pan.baidu.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""567""
        },
        {
          ""Name"": ""NVIDIA录屏"",
          ""Descr"": ""英伟达N卡官方应用，提供便捷的游戏内遮罩录屏、性能监控与驱动更新。"",
          ""Url"": ""https://www.nvidia.cn/software/nvidia-app-enterprise/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""568""
        },
        {
          ""Name"": ""office"",
          ""Descr"": ""微软官方办公套件门户，包含Word、Excel、PPT等核心生产力工具。"",
          ""Url"": ""https://www.office.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""137"",
          ""Id"": ""569""
        }
      ]
    },
    {
      ""Id"": ""139"",
      ""Title"": ""登录入口"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""农业银行"",
          ""Descr"": ""中国农业银行官方网站，提供个人网银与企业网银的安全登录入口。"",
          ""Url"": ""https://www.abchina.com/cn/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""139"",
          ""Id"": ""574""
        },
        {
          ""Name"": ""网易邮箱"",
          ""Descr"": ""网易官方邮箱登录入口，支持163、126及yeah等主流免费与VIP邮箱服务。"",
          ""Url"": ""https://mail.163.com/?msg=authfail#return"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""139"",
          ""Id"": ""575""
        },
        {
          ""Name"": ""工商银行"",
          ""Descr"": ""中国工商银行官方网站，提供个人网银与企业网银的安全登录入口。"",
          ""Url"": ""https://www.icbc.com.cn/icbc/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""139"",
          ""Id"": ""576""
        },
        {
          ""Name"": ""gmail"",
          ""Descr"": ""Google提供的安全、智能、易用的免费电子邮箱服务登录入口。"",
          ""Url"": ""https://accounts.google.com/v3/signin/identifier?..."",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""139"",
          ""Id"": ""577""
        },
        {
          ""Name"": ""路由器"",
          ""Descr"": ""本地局域网路由器管理后台通用登录入口（默认IP，用于设置WiFi及网络参数）。"",
          ""Url"": ""http://192.168.0.1/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""139"",
          ""Id"": ""578""
        }
      ]
    },
    {
      ""Id"": ""140"",
      ""Title"": ""购物"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""京东"",
          ""Descr"": ""国内领先的综合性正品购物平台，以数码家电、自营品质和极速物流见长。"",
          ""Url"": ""https://www.jd.com"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""140"",
          ""Id"": ""579""
        },
        {
          ""Name"": ""淘宝"",
          ""Descr"": ""阿里巴巴旗下国内最大的综合性C2C电商购物平台，商品种类万千。"",
          ""Url"": ""https://www.taobao.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""140"",
          ""Id"": ""580""
        },
        {
          ""Name"": ""闲鱼"",
          ""Descr"": ""阿里巴巴旗下的二手闲置物品交易与同城兴趣社区平台。"",
          ""Url"": ""https://www.goofish.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""140"",
          ""Id"": ""581""
        },
        {
          ""Name"": ""唯品会"",
          ""Descr"": ""主打品牌特卖的在线折扣零售商，在服饰、美妆等品类具有正品价格优势。"",
          ""Url"": ""https://www.vip.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""140"",
          ""Id"": ""582""
        },
        {
          ""Name"": ""得物"",
          ""Descr"": ""全球知名的潮流网购社区，主打正品球鞋、潮牌服饰的专业鉴定与交易。"",
          ""Url"": ""https://www.dewu.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""140"",
          ""Id"": ""583""
        }
      ]
    },
    {
      ""Id"": ""138"",
      ""Title"": ""知识"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""百度翻译"",
          ""Descr"": ""支持多语种互译的在线翻译工具，提供精准的文本、文档、网页及语音翻译服务。"",
          ""Url"": ""https://fanyi.baidu.com/?aldtype=16047#auto/zh"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""138"",
          ""Id"": ""570""
        },
        {
          ""Name"": ""phet"",
          ""Descr"": ""科罗拉多大学提供的免费交互式数学和科学模拟教学平台，适合直观演示理科原理。"",
          ""Url"": ""https://phet.colorado.edu/zh_CN/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""138"",
          ""Id"": ""571""
        },
        {
          ""Name"": ""中小学智慧平台"",
          ""Descr"": ""国家级教育数字基座，为师生提供海量优质的免费中小学课程视频与学习资源。"",
          ""Url"": ""https://basic.smartedu.cn/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""138"",
          ""Id"": ""572""
        },
        {
          ""Name"": ""百度文库"",
          ""Descr"": ""国内最大的在线文档分享平台，涵盖教育、工作、行业报告等各类资料库。"",
          ""Url"": ""https://wenku.baidu.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""138"",
          ""Id"": ""573""
        }
      ]
    },
    {
      ""Id"": ""141"",
      ""Title"": ""内网穿透"",
      ""SubTitle"": """",
      ""TopMenu"": false,
      ""UrlArr"": [
        {
          ""Name"": ""花生壳"",
          ""Descr"": ""国内老牌动态域名解析（DDNS）和内网穿透服务商，支持无公网IP建站部署。"",
          ""Url"": ""https://hsk.oray.com/download"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""141"",
          ""Id"": ""584""
        },
        {
          ""Name"": ""cpolar"",
          ""Descr"": ""安全高效的内网穿透工具，支持HTTP/TCP等协议，方便本地Web服务公网访问。"",
          ""Url"": ""https://www.cpolar.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""141"",
          ""Id"": ""585""
        },
        {
          ""Name"": ""路由侠"",
          ""Descr"": ""简单易用的内网穿透与端口映射软件，常用于本地建站测试与游戏多机联机。"",
          ""Url"": ""https://www.luyouxia.com/"",
          ""Icon"": """",
          ""Index"": ""0"",
          ""CatId"": ""141"",
          ""Id"": ""586""
        }
      ]
    }
  ],
  ""JobTypeDataArr"": []
}";

        /// <summary>
        /// Nested in SystemData, so outside code names it SystemData.TableAct. Its only member has
        /// the explicit value 1, so default(TableAct), which is 0, matches no named member. Casting
        /// 0 or any other int to TableAct does not throw, so code that receives a TableAct has to
        /// compare it with MP4Conver rather than assume it is valid.
        /// </summary>
        public enum TableAct
        {
            /// <summary>
            /// If this enum is stored as its integer, the value 1 is what gets written. Renumbering
            /// it would then change what existing stored values mean, while renaming the member
            /// alone leaves cast integers unaffected.
            /// </summary>
            MP4Conver=1
        }
    }
}
