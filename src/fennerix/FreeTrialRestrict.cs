/*
 * Free-trial restriction level of an account; none, value zero, is the default.
 */
namespace fennerix
{
	enum FreeTrialRestrict
	{
        /// <summary>制限なし</summary>
		none, 
        /// <summary>ファイルのアップロードやフォルダーの作成を禁止し、一定時間後あるいは次回起動時に切断する。</summary>
        close
    }
}
