/*
 * Checks saved data through Serialize and PlayerPrefs, JSON mapping of float and long fields, and
 * when the title advert plays. Loads after a restart are checked by reloading both store
 * assemblies in a new context, so their statics start fresh while the file stays.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;
using Cross.Android.Ad;
using ObveZa.Basic.Data;
using Xunit;

public class DataTests
{
	[Serializable]
	public class SaveData
	{
		public int stage;
		public string name;
	}

	public class Record
	{
		public float time;
		public long id;
		public long count;
	}

	// Serialize.Load as a new process would run it: the store read afresh from its file.
	static object LoadFromAFreshStore(string key)
	{
		// A collectible context, so the fresh copies can be unloaded.
		AssemblyLoadContext fresh = new AssemblyLoadContext("fresh store", true);
		fresh.LoadFromAssemblyPath(typeof(PreviewLabs.PlayerPrefs).Assembly.Location);
		Type serialize = fresh.LoadFromAssemblyPath(typeof(Serialize).Assembly.Location).GetType(typeof(Serialize).FullName);
		return serialize.GetMethod("Load").MakeGenericMethod(typeof(SaveData)).Invoke(null, new object[] { key });
	}

	[Fact]
	public void SavedDataIsKeptEncryptedAcrossARestart()
	{
		// A Japanese name checks that text outside ASCII survives; Commit writes the store out
		// before the fresh load reads it.
		Serialize.Save("save test", new SaveData { stage = 3, name = "セーブ" });
		Serialize.Save<SaveData>("null test", null);
		Serialize.Commit();

		SaveData loaded = (SaveData)LoadFromAFreshStore("save test");
		Assert.Equal((3, "セーブ"), (loaded.stage, loaded.name));
		// The stored string does not show the field name in plain text.
		Assert.DoesNotContain("stage", PreviewLabs.PlayerPrefs.GetString("save test"));
		// Saving null writes no key, and loading a key never saved gives null.
		Assert.False(PreviewLabs.PlayerPrefs.HasKey("null test"));
		Assert.Null(Serialize.Load<SaveData>("missing test"));
	}

	[Fact]
	public void JsonRoundTripsFloatAndLongFields()
	{
		// 1L << 40 is beyond int's range, and 1.25 is exact in a float.
		Record record = Cross.JsonMapper.ToObject<Record>(Cross.JsonMapper.ToJson(new Record { time = 1.25f, id = 1L << 40, count = 7 }));

		Assert.Equal((1.25f, 1L << 40, 7L), (record.time, record.id, record.count));
	}

	[Fact]
	public void TheTitleAdvertPlaysOnceAfterItHasLoaded()
	{
		// Both flags are static and live on between tests, so they are reset first.
		TitleAdOpner.ad = false;
		AdManager.IsLoaded = false;
		Scene scene = Play.Start();
		TitleAdOpner opener = scene.adController.GetComponent<TitleAdOpner>();
		Assert.Equal(0, scene.adController.playCount);

		AdManager.IsLoaded = true;
		scene.Wait(1);
		Assert.Equal(1, scene.adController.playCount);

		// With the flag cleared but the opener's controller gone, a second play must not happen.
		TitleAdOpner.ad = false;
		opener.adController = null;
		scene.Wait(1);
		Assert.Equal(1, scene.adController.playCount);
	}
}
