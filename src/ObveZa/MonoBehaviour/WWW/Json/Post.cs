/*
 * Holds fixed web-service endpoint addresses and the field-name keys that go with request data.
 * URL gives a base path and full endpoint strings; Post gives the key strings and an integer app
 * version code, which callers combine when building requests.
 */
namespace ObveZa.MonoBehaviour.WWW.Json
{
	public static class URL
	{
		/// <summary>
		/// Each endpoint below repeats this base path in full rather than building on Main, so
		/// changing Main leaves them unchanged.
		/// </summary>
		public const string Main = "http://203.0.113.10:8080/jewelleryskyweb/rest";

		// プレイヤーが起動したかどうか
		// ユーザー情報、ユーザー状態の登録
		public const string UpdateUserStatus = "http://203.0.113.10:8080/jewelleryskyweb/rest/user/updateUserStatus";

		// プレイヤーがシーンの対戦データを入力
		public const string InsertUserScore = "http://203.0.113.10:8080/jewelleryskyweb/rest/battle/insertUserScore";

		// プレイヤーがシーンの対戦データをリストを受けて取る
		public const string LoadRankingList = "http://203.0.113.10:8080/jewelleryskyweb/rest/battle/loadRankingList";

		// プレイヤーがログインしたかどうか
		public const string InsertUserLogin = "http://203.0.113.10:8080/jewelleryskyweb/rest/history/insertUserLogin";

		// プレイヤーが変わったアクションを表現する
		public const string InsertUserAction = "http://203.0.113.10:8080/jewelleryskyweb/rest/history/insertUserAction";

		//広告のとびらの、広告の表示フラグ
		public const string LoadAdStatus = "http://203.0.113.10:8080/jewelleryskyweb/rest/user/loadAdStatus";

		//広告のとびらの、広告のとびら発表アイテム付与フラグ
		public const string LoadIncentiveFlgResource = "http://203.0.113.10:8080/jewelleryskyweb/rest/user/loadIncentiveFlgResource";
	}

	/// <summary>
	/// The values, not the constant names, are the field names used, so editing a value changes the
	/// field while renaming a constant does not.
	/// </summary>
	public static class Post
	{
		public const string DeviceID = "device_id";
		public const string CountryCode = "country_code";
		public const string UserName = "user_name";
		public const string UserValue01 = "user_value01";
		public const string Period = "period";
		public const string SortType = "sort_type";
		public const string TotalPlaytime = "total_playtime";
		/// <summary>
		/// The constant names use one digit while their values use two, as in user_state01.
		/// </summary>
		public const string UserState1 = "user_state01";
		public const string UserState2 = "user_state02";
		public const string UserState3 = "user_state03";
		public const string ActionCategory = "action_category";
		public const string ActionState01 = "action_state01";
		public const string ActionState02 = "action_state02";
		public const string ActionState03 = "action_state03";
		public const string DispType = "disp_type";

		/// <summary>
		/// Being a const, this number is compiled into any assembly that reads it, so those
		/// assemblies must be rebuilt to pick up a new value.
		/// </summary>
		public const int AppVerCode = 40;
	}
}
