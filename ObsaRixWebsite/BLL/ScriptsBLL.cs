/*
 * Manages a queue in the Scripts table, where rows with s_waiting_run=1 are pending. SetWaitRun
 * and SetWaitRunByVoiceKw flag scripts. GetWaitRunModel hands out the flagged row with the lowest
 * s_id, and SetRunResult stores its output and clears the flag so the next row can come up. The
 * remaining methods insert, edit, list and delete rows, and s_show separates visible scripts from
 * hidden ones.
 */
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 自动化脚本队列
    /// </summary>
    public class ScriptsBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public ScriptsBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 取最早一条等待运行的脚本，没有时返回 null
        /// </summary>
        public ScriptsModel? GetWaitRunModel()
        {
            // The same row is returned on every call until SetRunResult clears its flag.
            return mDataHelper.Query<ScriptsModel>("select * from Scripts where s_waiting_run=1 order by s_id limit 1").FirstOrDefault();
        }

        /// <summary>
        /// 保存运行结果并取消等待
        /// </summary>
        public void SetRunResult(int scriptId, string result)
        {
            mDataHelper.ExecuteNonQuery("update Scripts set s_result=@p0,s_waiting_run=0 where s_id=@p1", result, scriptId);
        }

        /// <summary>
        /// 把语音关键词对应的脚本（含 VoiceScripts 关联的脚本）设为等待运行，返回脚本数
        /// </summary>
        public int SetWaitRunByVoiceKw(string keyword)
        {
            // @p0 appears twice but is bound once, so the direct keyword match and the
            // VoiceScripts lookup use the same value. The s_voice_kw<>'' test stops an empty
            // keyword from flagging every script that has no keyword. The count is of updated
            // rows, so a script matched both ways counts once.
            return mDataHelper.ExecuteNonQuery("update Scripts set s_waiting_run=1 where (s_voice_kw<>'' and s_voice_kw=@p0) or s_id in (select vs_script_id from VoiceScripts where vs_kw=@p0)", keyword);
        }

        /// <summary>
        /// 删除内置的隐藏脚本
        /// </summary>
        public void DelDefaultScript()
        {
            // Only hidden rows with exactly this name are deleted; a visible script with the same
            // name stays.
            mDataHelper.ExecuteNonQuery("delete from Scripts where s_show=0 and s_name=@p0", "QQ文件传输");
        }

        /// <summary>
        /// 新增脚本
        /// </summary>
        public int Insert(ScriptsModel model)
        {
            // An empty s_show is stored as "1", so a new script is visible unless the model sets
            // otherwise.
            return mDataHelper.ExecuteNonQuery("insert into Scripts (s_name,s_script,s_voice_kw,s_show,s_result,s_addtime) values (@p0,@p1,@p2,@p3,@p4,@p5)",
                model.s_name, model.s_script, model.s_voice_kw, model.s_show == "" ? "1" : model.s_show, model.s_result, model.s_addtime);
        }

        /// <summary>
        /// 取给用户看的脚本（s_show = 1），按 ID 排序
        /// </summary>
        public List<ScriptsModel> GetShowList()
        {
            return mDataHelper.Query<ScriptsModel>("select * from Scripts where s_show=1 order by s_id");
        }

        /// <summary>
        /// 保存脚本的名称、步骤与语音关键词
        /// </summary>
        public int Update(ScriptsModel model)
        {
            // s_show, s_result and the waiting flag are left as they were.
            return mDataHelper.ExecuteNonQuery("update Scripts set s_name=@p0,s_script=@p1,s_voice_kw=@p2 where s_id=@p3",
                model.s_name, model.s_script, model.s_voice_kw, model.s_id);
        }

        /// <summary>
        /// 删除脚本
        /// </summary>
        public int Delete(int scriptId)
        {
            return mDataHelper.ExecuteNonQuery("delete from Scripts where s_id=@p0", scriptId);
        }

        /// <summary>
        /// 设为等待运行（由主窗口的定时器执行）
        /// </summary>
        public int SetWaitRun(int scriptId)
        {
            return mDataHelper.ExecuteNonQuery("update Scripts set s_waiting_run=1 where s_id=@p0", scriptId);
        }
    }
}
